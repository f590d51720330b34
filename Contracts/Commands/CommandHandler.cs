using System;
using System.Windows.Input;

namespace Contracts.Commands
{
    /// <summary>
    /// CommandHandler. attaches delegate methoddes to an object parameter
    /// </summary>
    public class CommandHandler : ICommand
    {
        #region Private members
        /// <summary>
        /// Delegate method of CommandHandler
        /// </summary>
        private Action<object> _execute;

        /// <summary>
        /// Delegate method of CommandHandler
        /// </summary>
        private Func<object, bool> _canexecute;
        #endregion

        #region Interface Implementation ICommand
        /// <summary>
        /// Implementation of event CanExecuteChanged
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Raising of CanExecuteChanged is left to the WPF CommandManager, which asks all
            // commands again on its own triggers.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion

        #region .ctor
        /// <summary>
        /// Command handler constructor
        /// </summary>
        public CommandHandler(Action<object> execute, Func<object, bool> canexecute = null)
        {
            // The execute delegate is not checked here; a null one throws only when Execute is
            // called.
            this._execute = execute;
            this._canexecute = canexecute;
        }
        #endregion

        #region Service
        /// <summary>
        /// Check object parameter 
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // Without a canexecute delegate the command is always enabled.
            bool canExecute = true;
            if (_canexecute != null)
                canExecute = _canexecute(parameter);
            return canExecute;
        }

        /// <summary>
        /// Execute delegate method with a parameter
        /// </summary>
        public void Execute(object parameter)
        {
            // Runs without asking CanExecute first; callers must check it when needed.
            _execute(parameter);
        }
        #endregion
    }
}
