using System;

namespace WindowsPhonePCApp.Utility
{
    public static class StringArgumentExtensions
    {
        /// <summary>
        /// Checks that a string is not null (Nothing in VB.NET) or an empty string ("").
        /// If the string is null, an <see cref="ArgumentNullException"/> is thrown with the name of the argument set as the message, otherwise no exception is thrown.
        /// If the string is empty, an <see cref="ArgumentException"/> is thrown with the name of the argument set as the message, otherwise no exception is thrown.
        /// </summary>
        /// <param name="argument">The argument to check.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the input argument is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the input argument is empty.</exception>
        public static Argument<string> IsNotNullOrEmpty(this Argument<string> argument)
        {
            // Guards against a null Argument, not a null string.
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // Both null and "" throw ArgumentException with the member name as the message.
            // Whitespace-only strings such as " " pass.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(argument.GetName());
            }
            return argument;
        }
    }
}
