using Microsoft.Practices.Prism.Commands;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the relays window of a Telrovex detector: the relay states are the flags of the
    /// device's settings, which the check boxes set; Latch sends them to the detector.
    /// </summary>
    public class RelaysViewModel : CoreJobViewModel
    {
        private Device _device;

        /// <summary>
        /// The detector; its relay states are Settings.Relays (TelrovexDetectorSettings), bound
        /// through Settings so that settings read anew are followed.
        /// </summary>
        public Device Device
        {
            get { return _device; }
        }

        public DelegateCommand LatchCommand { get; private set; }

        public RelaysViewModel(ICore core, Device device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            LatchCommand = new DelegateCommand(() => TryStart(() => _core.LatchRelays(_device)), () => _core.CurrentState == MainState.Idle);
        }

        protected override void OnCoreStateChanged()
        {
            LatchCommand.RaiseCanExecuteChanged();
        }

        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            if (e.Operation == MainState.LatchingRelays)
                CheckFinished(e);
        }
    }
}
