using System;
using System.Windows.Input;

namespace SolviRel.Infrastructure
{
    /// <summary>
    /// A command that runs the action it was built with.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Handlers are not stored: CanExecute is always true, so the event never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException.
            this.execute((T)parameter);
        }
    }
}
