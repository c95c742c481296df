/*
 * Adapts an action and an optional predicate to WPF's ICommand, ignoring the command parameter;
 * with no predicate, it can always execute.
 */
using System;
using System.Windows.Input;

namespace BIMModule.Helpers
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public event EventHandler CanExecuteChanged
        {
            // Handlers hook CommandManager.RequerySuggested, so WPF re-queries CanExecute after
            // input and focus changes.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
