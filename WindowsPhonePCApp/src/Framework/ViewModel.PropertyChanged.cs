using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Framework
{
    /// <summary>
    /// This class is inherited by all ViewModels.  It provides support for
    /// <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public abstract partial class ViewModel : ObservableObject
    {
        /// <summary>
        /// Raises this object's PropertyChanged event.  This event is used to 
        /// notify the view that it should refresh.
        /// </summary>
        /// <typeparam name="T">Type of object that will contain this method.</typeparam>
        /// <param name="propertyExpression">Lambda expression approach to raising the PropertyChanged Event.</param>
        [DebuggerStepThrough]
        public override void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A null expression raises nothing, where the base method would fail on it.
            if (propertyExpression == null)
            {
                return;
            }

            // This throws ArgumentException when the body is not a member access, for example ()
            // => GetName().
            string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            OnPropertyChanged(propertyName);
        }
    }
}
