using System;
using System.Linq.Expressions;

namespace PAClientShared
{
    /// <summary>
    /// "name=value" of a variable for log lines: PrintNameVal(() => x).
    /// </summary>
    public static class ReflectionHelper
    {
        public static string PrintNameVal<T>(Expression<Func<T>> expression, bool quoted = true)
        {
            string value = ValueOf(expression);
            return NameOf(expression) + "=" + (quoted ? "'" + value + "'" : value);
        }

        /// <summary>
        /// As PrintNameVal, with the variable's type: "name (Type)='value'".
        /// </summary>
        public static string PrintNameVal2<T>(Expression<Func<T>> expression)
        {
            return NameOf(expression) + " (" + typeof(T).Name + ")='" + ValueOf(expression) + "'";
        }

        static string NameOf<T>(Expression<Func<T>> expression)
        {
            return expression.Body is MemberExpression member ? member.Member.Name : expression.Body.ToString();
        }

        // Used while logging failures, so reading the value must not throw.
        static string ValueOf<T>(Expression<Func<T>> expression)
        {
            try
            {
                object value = expression.Compile()();
                return value == null ? "null" : value.ToString();
            }
            catch (Exception ex)
            {
                return "(" + ex.GetType().Name + ")";
            }
        }
    }
}
