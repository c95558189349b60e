using System;

namespace WindowsPhonePCApp.Utility
{
    /// <summary>
    /// Range checks for int arguments. Each returns the same Argument so that checks can chain. A
    /// failure throws ArgumentOutOfRangeException, or ArgumentException for equality, with the
    /// member name as the message.
    /// </summary>
    public static class IntArgumentExtensions
    {
        /// <summary>
        /// Checks that an integer lies in a certain range (inclusive by default).
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="minValue">The inclusive minimum value of the argument.</param>
        /// <param name="maxValue">The insclusive maximum value of the argument.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="argument"/> does not lie in the specified range (inclusive or exclusive).</exception>
        public static Argument<int> IsInRange(this Argument<int> argument, int minValue, int maxValue, bool exclusive = false)
        {
            // This catches only a call on a null Argument. The checked value itself is an int and
            // cannot be null.
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // With exclusive set, both bounds are rejected, so IsInRange(1, 5, true) accepts 2 to
            // 4 and the default accepts 1 to 5. If minValue is greater than maxValue, every value
            // fails.
            if (value < minValue || value > maxValue || (exclusive && (value == minValue || value == maxValue)))
            {
                throw new ArgumentOutOfRangeException(argument.GetName());
            }
            return argument;
        }

        /// <summary>
        /// Checks that an integer's value is greater than some number.
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="minValue">The exclusive minimum value of the argument.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="argument"/> does not lie in the specified range (inclusive or exclusive).</exception>
        public static Argument<int> IsGreaterThan(this Argument<int> argument, int minValue)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // Strict bound: IsGreaterThan(0) rejects 0 and accepts 1.
            if (value <= minValue)
            {
                throw new ArgumentOutOfRangeException(argument.GetName());
            }
            return argument;
        }

        /// <summary>
        /// Checks that an integer's value is greater than or equal to some number.
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="minValue">The inclusive minimum value of the argument.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="argument"/> does not lie in the specified range (inclusive or exclusive).</exception>
        public static Argument<int> IsGreaterThanOrEqualTo(this Argument<int> argument, int minValue)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // Inclusive bound: IsGreaterThanOrEqualTo(0) accepts 0 and rejects -1.
            if (value < minValue)
            {
                throw new ArgumentOutOfRangeException(argument.GetName());
            }
            return argument;
        }

        /// <summary>
        /// Checks that an integer's value is less than some number.
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="maxValue">The exclusive maximum value of the argument.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="argument"/> does not lie in the specified range (inclusive or exclusive).</exception>
        public static Argument<int> IsLessThan(this Argument<int> argument, int maxValue)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // Strict bound: IsLessThan(10) rejects 10 and accepts 9.
            if (value >= maxValue)
            {
                throw new ArgumentOutOfRangeException(argument.GetName());
            }
            return argument;
        }

        /// <summary>
        /// Checks that an integer's value is less than or equal to some number.
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="maxValue">The inclusive maximum value of the argument.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="argument"/> does not lie in the specified range (inclusive or exclusive).</exception>
        public static Argument<int> IsLessThanOrEqualTo(this Argument<int> argument, int maxValue)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // Inclusive bound: IsLessThanOrEqualTo(10) accepts 10 and rejects 11.
            if (value > maxValue)
            {
                throw new ArgumentOutOfRangeException(argument.GetName());
            }
            return argument;
        }

        /// <summary>
        /// Checks that an integer's value is equal some number.
        /// </summary>
        /// <param name="argument">The int to check.</param>
        /// <param name="equivalentValue">The value that the argument must be equal to.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="argument"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="argument"/> is not equal to <paramref name="equivalentValue"/>.</exception>
        public static Argument<int> IsEqualTo(this Argument<int> argument, int equivalentValue)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }
            var value = argument.GetValue();
            // A mismatch throws ArgumentException rather than ArgumentOutOfRangeException, unlike
            // the other checks in this class.
            if (value != equivalentValue)
            {
                throw new ArgumentException(argument.GetName());
            }
            return argument;
        }
    }
}
