using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Communications;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the OK and Cancel commands, and the events its
    /// window handles. A language change of the translator makes it run UpdateStrings.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        protected ITranslator _translator;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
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
        /// <summary>
        /// Sets the field and raises PropertyChanged when the value changes.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property the expression names, as in OnPropertyChanged(() => Name).
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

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
