using System;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Communications;
using RemoteModel.Helpers;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Base of the view models: the OK and Cancel commands, and the events its window handles. A
    /// language change of the translator makes it run UpdateStrings.
    /// </summary>
    public abstract class BaseViewModel : BindableBase
    {
        protected ITranslator _translator;

        #region Events
        /// <summary>
        /// A window to open or close. Not named WindowAction: that name would hide the enum in the
        /// derived classes.
        /// </summary>
        public event EventHandler<WindowActionEventArgs> WindowActionRequested;
        /// <summary>
        /// The view model is done (OK or Cancel): its window closes.
        /// </summary>
        public event EventHandler CloseRequested;
        public event EventHandler<ErrorMessageEventArgs> Error;
        public event EventHandler<MessageEventArgs> Information;
        public event EventHandler<ConnectionEventArgs> ConnectionChanged;
        #endregion

        public DelegateCommand OKButtonCommand { get; private set; }
        public DelegateCommand CancelButtonCommand { get; private set; }

        protected BaseViewModel(ITranslator translator)
        {
            _translator = translator;
            _translator.LanguageChanged += Translator_LanguageChanged;
            OKButtonCommand = new DelegateCommand(DoOK, CanDoOK);
            CancelButtonCommand = new DelegateCommand(DoCancel, CanDoCancel);
        }

        /// <summary>
        /// Stops following language changes, so that the long-lived translator lets go of this view
        /// model (and, through its events, of the closed window). Called when its window closes.
        /// </summary>
        public void DetachTranslator()
        {
            _translator.LanguageChanged -= Translator_LanguageChanged;
        }

        private void Translator_LanguageChanged(object sender, EventArgs e)
        {
            UpdateStrings();
        }

        #region Virtual methods
        /// <summary>
        /// Refreshes the texts built from translated strings after a language change.
        /// </summary>
        public virtual void UpdateStrings()
        {
        }

        /// <summary>
        /// Called when a kept view model is shown again; its state is new, so the commands are queried again.
        /// </summary>
        public virtual void Initialize()
        {
            OKButtonCommand.RaiseCanExecuteChanged();
            CancelButtonCommand.RaiseCanExecuteChanged();
        }

        public virtual void DoOK()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool CanDoOK()
        {
            return true;
        }

        public virtual void DoCancel()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual bool CanDoCancel()
        {
            return true;
        }
        #endregion

        #region Notification
        protected void OnWindowAction(WindowActionEventArgs e)
        {
            WindowActionRequested?.Invoke(this, e);
        }

        protected void OnError(ErrorMessageEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        protected void OnInformation(MessageEventArgs e)
        {
            Information?.Invoke(this, e);
        }

        protected void OnConnectionChanged(ConnectionEventArgs e)
        {
            ConnectionChanged?.Invoke(this, e);
        }
        #endregion
    }
}
