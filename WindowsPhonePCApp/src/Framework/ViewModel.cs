/*
 * Base class for view models that turns plain delegates into ICommand objects through
 * RelayCommand. Each GetCommand call builds a new command instance, so a property that calls it
 * returns a fresh command on every read.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using WindowsPhonePCApp.Commands;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Framework
{
    /// <summary>
    ///     The base class for ViewModel
    /// </summary>
    public abstract partial class ViewModel : ObservableObject
    {
        /// <summary>
        /// Wraps a parameterless action. The optional canExecute predicate is passed through to
        /// RelayCommand as given, including null.
        /// </summary>
        protected ICommand GetCommand(Action execute, Func<bool> canExecute = null)
        {
            return new RelayCommand(execute, canExecute);
        }

        /// <summary>
        /// Typed variant for commands whose CommandParameter is handed to the action and predicate
        /// as a T.
        /// </summary>
        protected ICommand GetCommand<T>(Action<T> execute, Predicate<T> canExecute = null)
        {
            return new RelayCommand<T>(execute, canExecute);
        }
    }
}
