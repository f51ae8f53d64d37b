/*
 * Wraps an action and an optional predicate as a WPF ICommand. Execute runs the action and
 * CanExecute asks the predicate. Re-evaluation comes from the CommandManager's global requery, not
 * from this command.
 */
using System;
using System.Windows.Input;

namespace FlexiDesktop.Beans
{
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public AnotherCommandImplementation(Action<object> execute) : this(execute, null)
        {

        }
        public AnotherCommandImplementation(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            // With no predicate given, CanExecute returns true for every parameter.
            _canExecute = canExecute ?? (x => true);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Handlers are attached straight to the static RequerySuggested event, so they fire
        /// whenever WPF requeries commands in general.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Refresh()
        {
            // Makes WPF raise RequerySuggested, so bound controls call CanExecute again.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
