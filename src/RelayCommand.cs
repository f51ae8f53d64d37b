/*
 * Wraps an action and an optional predicate as a WPF ICommand; the command parameter is ignored by
 * both. With no predicate, CanExecute is always true. CanExecuteChanged forwards to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute after input.
 */
using System;
using System.Windows.Input;

namespace FlexiDesktop
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // A null action throws here instead of on first Execute.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        // This method is required by the ICommand interface
        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
