using System;
using System.Windows.Input;

namespace WindowsPhonePCApp.Commands
{
    /// <summary>
    /// A command that runs an action, when its predicate (if any) allows it.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// A null execute is passed on as null, so the base constructor throws
        /// ArgumentNullException. The command parameter is ignored.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(execute == null ? null : new Action<object>(parameter => execute()), canExecute == null ? null : new Predicate<object>(parameter => canExecute()))
        {
        }
    }

    /// <summary>
    /// A command that runs an action on its parameter, when its predicate (if any) allows it.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// This class never raises the event.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException, and null with a value-type
            // T throws NullReferenceException. With no predicate, the command is always enabled.
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
