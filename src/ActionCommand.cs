/*
 * Wraps a required action and an optional predicate as a WPF ICommand: Execute forwards to the
 * action, CanExecute to the predicate, and change notification comes from CommandManager's global
 * requery event.
 */
using System;
using System.Windows.Input;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class ActionCommand : ICommand
    {
        private readonly Action<object> _executeHandler;
        private readonly Func<object, bool> _canExecuteHandler;

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight onto CommandManager.RequerySuggested, so this command never
            // raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ActionCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _executeHandler = execute ?? throw new ArgumentNullException(nameof(execute), "execute cannot be null");
            _canExecuteHandler = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate leaves the command always enabled.
            return _canExecuteHandler == null || _canExecuteHandler.Invoke(parameter);
        }

        public void Execute(object parameter)
        {
            _executeHandler.Invoke(parameter);
        }
    }

}
