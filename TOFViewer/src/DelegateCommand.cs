using System;
using System.Windows;

namespace TOFViewer
{
    /// <summary>
    /// Implementation of a command to be used with UI data binding architecture.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        /// <summary>
        /// Constructs a command implementation
        /// </summary>
        /// <param name="execute">The delegate action to be performed</param>
        public DelegateCommand(Action execute)
            : this(execute, null)
        { }

        /// <summary>
        /// Constructs a command implementation
        /// </summary>
        /// <param name="execute">The delegate action to be performed</param>
        /// <param name="canExecute">Delegate to determine if command can be executed</param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(delegate(object o) { execute(); }, delegate(object o) { return canExecute == null ? true : canExecute(); })
        { }

        /// <summary>
        /// Constructs a command implementation
        /// </summary>
        /// <param name="execute">The delegate action to be performed</param>
        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        { }

        /// <summary>
        /// Constructs a command implementation
        /// </summary>
        /// <param name="execute">The delegate action to be performed</param>
        /// <param name="canExecute">Delegate to determine if command can be executed</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        { }
    }
}
