/*
 * Drives a bus scan from the window. Start hands the address range to the core, and Pause, Resume
 * and Stop steer the scan in progress, each enabled by the core's state and its pending user
 * request. A second handler on the core's PropertyChanged follows the address being scanned,
 * alongside the base class's handler for state and progress. Only the outcome of a bus scan is
 * reported. The devices found are shown straight from the repository's collection.
 */
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Business;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the bus scan window: scans an address range with pause, resume and cancel, and shows
    /// the address in progress and the devices found, which the scan puts in the repository.
    /// </summary>
    public class ScanViewModel : CoreJobViewModel
    {
        private IDeviceRepository _repository;
        /// <summary>
        /// The range starts as 0 to 127, and both ends are passed to StartScanBus as they stand
        /// when Start runs.
        /// </summary>
        private byte _startAddress = 0;
        private byte _endAddress = 127;

        #region Properties
        public byte StartAddress
        {
            get { return _startAddress; }
            set { SetProperty(ref _startAddress, value); }
        }

        public byte EndAddress
        {
            get { return _endAddress; }
            set { SetProperty(ref _endAddress, value); }
        }

        public byte CurrentAddress
        {
            get { return _core.CurrentAddressInProgress; }
        }

        /// <summary>
        /// The devices found (the repository's devices).
        /// </summary>
        public ObservableCollection<Device> Devices
        {
            // The repository's own collection is returned, so devices the scan adds appear through
            // that collection's change events, with no property change raised here.
            get { return _repository.DeviceCollection; }
        }

        public DelegateCommand StartCommand { get; private set; }
        public DelegateCommand PauseCommand { get; private set; }
        public DelegateCommand ResumeCommand { get; private set; }
        public DelegateCommand StopCommand { get; private set; }
        #endregion

        public ScanViewModel(ICore core, IDeviceRepository repository, ITranslator translator)
            : base(core, translator)
        {
            _repository = repository;
            // This subscription is added on top of the base class's, which does not handle
            // CurrentAddressInProgress, and OnDispose removes it again.
            _core.PropertyChanged += Core_PropertyChanged;
            StartCommand = new DelegateCommand(() => TryStart(() => _core.StartScanBus(StartAddress, EndAddress)), () => _core.CurrentState == MainState.Idle);
            // Pause is offered only while no user request is pending. Once the request is Pausing
            // or Paused, Resume is enabled instead.
            PauseCommand = new DelegateCommand(() => TryStart(_core.PauseScanBus), () => IsScanning && _core.UserRequest == AsyncUserRequest.None);
            ResumeCommand = new DelegateCommand(() => TryStart(_core.ResumeScanBus), () => IsScanning && (_core.UserRequest == AsyncUserRequest.Pausing || _core.UserRequest == AsyncUserRequest.Paused));
            StopCommand = new DelegateCommand(() => TryStart(_core.CancelScanBus), () => IsScanning);
        }

        public override void OnDispose()
        {
            // Removing this handler before calling base.OnDispose means neither handler is left on
            // the core after the window closes.
            _core.PropertyChanged -= Core_PropertyChanged;
            base.OnDispose();
        }

        private bool IsScanning
        {
            get { return _core.CurrentState == MainState.BusScanning; }
        }

        protected override void OnCoreStateChanged()
        {
            StartCommand.RaiseCanExecuteChanged();
            PauseCommand.RaiseCanExecuteChanged();
            ResumeCommand.RaiseCanExecuteChanged();
            StopCommand.RaiseCanExecuteChanged();
        }

        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            // Other jobs finishing are ignored, and a scan the user cancelled is not shown as an
            // error, because CheckFinished skips it.
            if (e.Operation == MainState.BusScanning)
                CheckFinished(e);
        }

        private void Core_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAddressInProgress")
                OnPropertyChanged(() => CurrentAddress);
        }
    }
}
