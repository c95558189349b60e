using System;
using System.Linq.Expressions;
using System.Reflection;

namespace WindowsPhonePCApp.Utility
{
    /// <summary>
    /// Entry point for fluent argument checks. The argument is passed as a lambda such as () =&gt;
    /// name so that its member name can go into exception messages.
    /// </summary>
    public static class Argument
    {
        /// <summary>
        /// Checks the argument expressed as a linq expression.
        /// </summary>
        /// <typeparam name="T">The type of the argument to check.</typeparam>
        /// <param name="expression">The expression to check.</param>
        /// <returns>An instance of the <see cref="Argument{T}" /> class to chain additional checks on to.</returns>
        public static Argument<T> Check<T>(Expression<Func<T>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            // Only a member access, such as a captured local, parameter or field, is accepted
            // because GetName reads the name from the body. A lambda like () => 5 is rejected
            // here.
            if (!(expression.Body is MemberExpression))
            {
                throw new ArgumentException("expression");
            }

            return new Argument<T>(expression);
        }
    }

    public class Argument<T>
    {
        Expression<Func<T>> expression;

        /// <summary>
        /// Repeats the checks in Check so that direct construction keeps the rule that the body is
        /// a MemberExpression.
        /// </summary>
        public Argument(Expression<Func<T>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            if (!(expression.Body is MemberExpression))
            {
                throw new ArgumentException("expression");
            }
            this.expression = expression;
        }

        /// <summary>
        /// Specifies a predicate that the argument must fullfill. If the predicate is not fullfilled, an <see cref="ArgumentException"/> is raised with the message set to the name of the argument.
        /// </summary>
        /// <param name="predicate">The predicate which the argument must fullfill.</param>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="predicate"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the argument does not fullfill <paramref name="predicate"/>.</exception>
        public Argument<T> Is(Predicate<T> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // The value is read again on every check, so each chained check sees the member's
            // current value.
            var value = GetValue();
            if (!predicate(value))
            {
                throw new ArgumentException(GetName());
            }
            return this;
        }

        /// <summary>
        /// Checks that the argument is not null (Nothing in VB.NET).
        /// If the argument is null, an <see cref="ArgumentNullException"/> is thrown with the name of the argument set as the message, otherwise no exception is thrown.
        /// </summary>
        /// <returns>The <see cref="Argument{T}" /> instance to used for chacing more tests on to.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the input argument is null.</exception>
        public Argument<T> IsNotNull()
        {
            var value = GetValue();
            if (value == null)
            {
                throw new ArgumentNullException(GetName());
            }

            return this;
        }

        public T GetValue()
        {
            // changed to only compile the expression if necessary

            var expressionBody = (MemberExpression)expression.Body;
            // if the left member is a constant, we can simply get its value without the compiling the expression
            T value;

            // A lambda over a captured local or parameter reads a field of a constant closure
            // object. Reflection reads that field directly and avoids calling Compile on every
            // check.
            if (expressionBody.Expression.NodeType == ExpressionType.Constant)
            {
                var c = (ConstantExpression)expressionBody.Expression;
                if (expressionBody.Member.MemberType == MemberTypes.Property)
                {
                    value = (T)((PropertyInfo)expressionBody.Member).GetValue(c.Value, null);
                }
                else
                {
                    value = (T)((FieldInfo)expressionBody.Member).GetValue(c.Value);
                }
            }
            else
            {
                // Other shapes, such as a nested access like () => a.b, need compiling, which is
                // much slower than reflection.
                value = (T)expression.Compile().DynamicInvoke();
            }

            return value;
        }

        /// <summary>
        /// Returns only the last member name, e.g. "name" for () =&gt; name and "b" for () =&gt;
        /// a.b.
        /// </summary>
        public string GetName()
        {
            var expressionBody = (MemberExpression)expression.Body;
            return expressionBody.Member.Name;
        }
    }
}
