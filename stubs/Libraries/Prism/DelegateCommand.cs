/* DelegateCommand.cs ---
 *
 * Stand-in for Prism's Microsoft.Practices.Prism.Commands.DelegateCommand (Prism is not served by any
 * registry here). Only what RemoteSW calls: the (execute, canExecute) constructor and
 * RaiseCanExecuteChanged, plus the ICommand members WPF bindings use.
 */
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand whose Execute and CanExecute call the given delegates. The command does not watch
    /// anything: the owner calls RaiseCanExecuteChanged when the CanExecute result may have changed.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute()
        {
            return _canExecuteMethod();
        }

        public void Execute()
        {
            _executeMethod();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }

        /// <summary>
        /// Tells the bound controls to query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
