/*
 * Keeps a running log of bus traffic for the bus viewer window and drives the core's listen start
 * and stop. The constructor hooks four message events of the communication manager, each feeding
 * AddMessage with its own direction label, and OnDispose unhooks them. The listen commands only
 * start core jobs; _isListening changes only when OnOperationFinished sees the matching job end,
 * and every core state change or finished listen job re-queries both commands.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the bus viewer: starts and stops a listen session on the SenseNET bus and lists the
    /// messages the connection exchanges (SenseNET and PCI, sent and received), newest last.
    /// </summary>
    public class BusViewerViewModel : CoreJobViewModel
    {
        private IComManager _comManager;
        /// <summary>
        /// True between a finished Listening job and a finished StoppingListen job; it decides
        /// which of the two listen commands can run.
        /// </summary>
        private bool _isListening;

        public ObservableCollection<string> Messages { get; private set; }

        public DelegateCommand StartListenCommand { get; private set; }
        public DelegateCommand StopListenCommand { get; private set; }

        public BusViewerViewModel(ICore core, IComManager comManager, ITranslator translator)
            : base(core, translator)
        {
            _comManager = comManager;
            Messages = new ObservableCollection<string>();
            _comManager.SenseNETMessageSent += SenseNETMessageSent;
            _comManager.SenseNETMessageReceived += SenseNETMessageReceived;
            _comManager.PCIMessageSent += PCIMessageSent;
            _comManager.PCIMessageReceived += PCIMessageReceived;

            // Start needs an idle core and a Multisense device connection; Stop needs only an idle
            // core while listening, so neither can be pressed while a listen or stop job is still
            // running.
            StartListenCommand = new DelegateCommand(() => TryStart(_core.StartListenSenseNETBus), () => !_isListening && _core.CurrentState == MainState.Idle && _comManager.DeviceConnectionType == DeviceConnection.Multisense);
            StopListenCommand = new DelegateCommand(() => TryStart(_core.StopListenSenseNETBus), () => _isListening && _core.CurrentState == MainState.Idle);
        }

        /// <summary>
        /// A listen session still running is stopped.
        /// </summary>
        public override void OnDispose()
        {
            _comManager.SenseNETMessageSent -= SenseNETMessageSent;
            _comManager.SenseNETMessageReceived -= SenseNETMessageReceived;
            _comManager.PCIMessageSent -= PCIMessageSent;
            _comManager.PCIMessageReceived -= PCIMessageReceived;
            // The events are unhooked first, so no message is logged after disposal; the stop is
            // tried only on an idle core, so a busy core skips it.
            if (_isListening && _core.CurrentState == MainState.Idle)
                TryStart(_core.StopListenSenseNETBus);
            base.OnDispose();
        }

        protected override void OnCoreStateChanged()
        {
            StartListenCommand.RaiseCanExecuteChanged();
            StopListenCommand.RaiseCanExecuteChanged();
        }

        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            if ((e.Operation == MainState.Listening || e.Operation == MainState.StoppingListen) && CheckFinished(e))
            {
                // A finished Listening job sets the flag and a finished StoppingListen job clears
                // it; a job that CheckFinished rejects leaves it unchanged.
                _isListening = e.Operation == MainState.Listening;
                OnCoreStateChanged();
            }
        }

        #region Message events
        private void AddMessage(string kind, MessageExchangedEventArgs e)
        {
            // A sent SenseNET message with bytes 1, 162, 255 at 14:03:07.125 gives "14:03:07.125
            // SenseNET > 01-A2-FF"; a null message prints no bytes, and a non-null Nack adds "
            // NACK " and its text.
            Messages.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + kind + " " + BitConverter.ToString(e.Message ?? new byte[0]) + (e.Nack == null ? "" : " NACK " + e.Nack));
        }

        private void SenseNETMessageSent(object sender, MessageExchangedEventArgs e)
        {
            AddMessage("SenseNET >", e);
        }

        private void SenseNETMessageReceived(object sender, MessageExchangedEventArgs e)
        {
            AddMessage("SenseNET <", e);
        }

        private void PCIMessageSent(object sender, MessageExchangedEventArgs e)
        {
            AddMessage("PCI >", e);
        }

        private void PCIMessageReceived(object sender, MessageExchangedEventArgs e)
        {
            AddMessage("PCI <", e);
        }
        #endregion
    }
}
