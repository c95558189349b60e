using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace WindowsPhonePCApp.Framework
{
    /// <summary>
    /// Base of the objects that notify their property changes (view models and models).
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property that the lambda expression names.
        /// </summary>
        public virtual void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // PropertySupport throws ArgumentException for a lambda that is not a member access.
            // The ViewModel override ignores a null expression instead.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a handler removed between the check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public static class PropertySupport
    {
        /// <summary>
        /// The name of the property in an expression such as () => Name.
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // Only the member name is taken, so () => other.Name also yields "Name".
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            return memberExpression.Member.Name;
        }
    }
}
