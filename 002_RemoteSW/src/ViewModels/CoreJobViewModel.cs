using System;
using System.ComponentModel;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using RemoteModel.ServiceFaultConfiguration;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Base of the view models of the windows that run core jobs. It follows the core's state and
    /// progress, reports a start the core refuses and a job that ends with an error, and lets go of
    /// the core in OnDispose, which the window calls when it closes.
    /// </summary>
    public abstract class CoreJobViewModel : BaseViewModel
    {
        protected ICore _core;

        #region Properties
        /// <summary>
        /// The core's state, as text.
        /// </summary>
        public string State
        {
            get { return _core.CurrentState.ToString(); }
        }

        /// <summary>
        /// Progress of the running job, 0 to 100.
        /// </summary>
        public double Progress
        {
            get { return _core.ReceptionProgress; }
        }
        #endregion

        protected CoreJobViewModel(ICore core, ITranslator translator)
            : base(translator)
        {
            _core = core;
            _core.PropertyChanged += Core_PropertyChanged;
            _core.OperationFinished += Core_OperationFinished;
        }

        /// <summary>
        /// Called when the window closes.
        /// </summary>
        public virtual void OnDispose()
        {
            _core.PropertyChanged -= Core_PropertyChanged;
            _core.OperationFinished -= Core_OperationFinished;
        }

        #region Protected methods
        /// <summary>
        /// Runs a core call; a call the core refuses (InvalidOperationException, its message a
        /// translation key) is reported as an error.
        /// </summary>
        /// <returns>True when the core took the call.</returns>
        protected bool TryStart(Action start)
        {
            try
            {
                start();
                return true;
            }
            catch (InvalidOperationException ex)
            {
                OnError(new ErrorMessageEventArgs(_translator[ex.Message]));
                return false;
            }
        }

        /// <summary>
        /// Reports the error a finished job ended with, if any; a transfer the user cancelled is not
        /// reported.
        /// </summary>
        /// <returns>True when the job ended without error.</returns>
        protected bool CheckFinished(OperationFinishedEventArgs e)
        {
            if (e.Error == null)
                return true;
            if (!(e.Error is CancelOfTransmissionFileException))
                OnError(new ErrorMessageEventArgs(_translator[RemoteModelExceptionToDescriptionConverter.GetDescription(e.Error)]));
            return false;
        }

        /// <summary>
        /// The core's state or user request changed: the commands are queried again.
        /// </summary>
        protected virtual void OnCoreStateChanged()
        {
        }

        /// <summary>
        /// A core job finished; the derived view model picks its own jobs out.
        /// </summary>
        protected virtual void OnOperationFinished(OperationFinishedEventArgs e)
        {
        }
        #endregion

        #region Core events
        private void Core_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentState")
            {
                OnPropertyChanged(() => State);
                OnPropertyChanged(() => Progress);
                OnCoreStateChanged();
            }
            else if (e.PropertyName == "UserRequest")
            {
                OnCoreStateChanged();
            }
            else if (e.PropertyName == "ReceptionProgress")
            {
                OnPropertyChanged(() => Progress);
            }
        }

        private void Core_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            OnOperationFinished(e);
        }
        #endregion
    }
}
