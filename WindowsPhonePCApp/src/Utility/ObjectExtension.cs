using System;

namespace WindowsPhonePCApp.Utility
{
    public static class ObjectExtension
    {
        /// <summary>
        ///     Returns the value of the property named <paramref name="name" />
        /// </summary>
        /// <typeparam name="T">The type of the property. The value is cast to this type, an exception is thrown if it fails.</typeparam>
        /// <param name="obj">The object containing the property <paramref name="name" />.</param>
        /// <param name="name">The name of the property.</param>
        /// <returns>The value of the property <paramref name="name" />.</returns>
        /// <exception cref="InvalidCastException">Is thrown if the value cannot be cast to type <typeparamref name="T" />.</exception>
        /// <exception cref="InvalidOperationException">Is thrown if <paramref name="name" /> does not exist in <paramref name="obj" />.</exception>
        public static T GetPropValue<T>(this object obj, string name)
        {
            // Both checks run before reflection, so a null object or an empty name is reported by
            // argument name instead of as a NullReferenceException.
            Argument.Check(() => obj).IsNotNull();
            Argument.Check(() => name).IsNotNullOrEmpty();

            // GetProperty(name) finds only public properties. More than one match, such as a
            // property hidden by new, throws AmbiguousMatchException.
            var info = obj.GetType().GetProperty(name);
            if (info == null)
            {
                throw new InvalidOperationException();
            }
            // A null property value cast to a value type T throws NullReferenceException.
            return (T)info.GetValue(obj, null);
        }
    }
}
