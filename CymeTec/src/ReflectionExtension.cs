/*
 * Reads a member's name out of a LINQ expression tree, so callers can pass a lambda such as () =>
 * Prop instead of a string literal. GetMemberName also accepts method calls and unwraps
 * conversions recursively.
 */
using System;
using System.Linq.Expressions;

namespace CymeTec
{
    public static class ReflectionExtension
    {
        public static string GetName(Expression<Func<object>> exp)
        {
            // Get at the 'T' returned in PropertySupport.
            MemberExpression body = exp.Body as MemberExpression;

            // A value-type member returned as object arrives wrapped in a Convert UnaryExpression,
            // so the member is read from its operand.
            if (body == null)
                body = ((UnaryExpression)exp.Body).Operand as MemberExpression;

            return body.Member.Name;
        }

        public static string GetMemberName(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentException("The expression cannot be null.");
            }

            if (expression is MemberExpression)
            {
                // Reference type property or field
                var memberExpression = (MemberExpression)expression;
                return memberExpression.Member.Name;
            }

            if (expression is MethodCallExpression)
            {
                // Reference type method
                var methodCallExpression = (MethodCallExpression)expression;
                return methodCallExpression.Method.Name;
            }

            if (expression is UnaryExpression)
            {
                // Property, field of method returning value type
                var unaryExpression = (UnaryExpression)expression;
                // The recursion strips any number of nested conversions before the member or
                // method is reached. For example, a Convert around x.Count yields "Count".
                return GetMemberName(unaryExpression.Operand);
            }

            throw new ArgumentException("Invalid expression");
        }
    }
}
