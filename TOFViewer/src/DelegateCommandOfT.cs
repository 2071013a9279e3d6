/*
 * Generic ICommand for WPF binding that wraps a required execute action and an optional predicate
 * deciding whether the command may run. Change notifications reach subscribers through
 * CommandManager.RequerySuggested, which fires on WPF's own requeries or when
 * RaiseCanExecuteChanged forces one.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TOFViewer
{
    /// <summary>
    /// DelegateCommand class, used as a WPF command implementation
    /// </summary>
    public class DelegateCommand<T> : ICommand where T : class
    {
        private readonly Action<T> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            else
                _execute = execute;
            
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable.
            return (_canExecute == null) || (_canExecute(parameter));
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are hooked to CommandManager.RequerySuggested, so they are notified
            // whenever WPF requeries commands.
            add { CommandManager.RequerySuggested += value; CanExecuteChangedField += value; }
            remove { CommandManager.RequerySuggested -= value; CanExecuteChangedField -= value; }
        }

        private event EventHandler CanExecuteChangedField;

        public void Execute(object parameter)
        {
            // The parameter is cast with "as", so a value of another type reaches the action as
            // null instead of throwing.
            _execute(parameter as T);
        }

        public void RaiseCanExecuteChanged()
        {
            // This requery is global and re-evaluates every command, not just this one.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
