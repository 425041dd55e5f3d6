/*
 * Resolves member names from lambda expressions and reads, writes or copies properties by name
 * through reflection. The four public GetMemberName overloads check the lambda for null and pass
 * its body to a private resolver. That resolver reads a member access or a method call directly
 * and unwraps a unary node through the second private overload. Each property helper looks the
 * name up on the object's runtime type with a broad set of binding flags, and skips the access
 * when no such property exists.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace CymeTec {

  public static class StaticReflection {

    /// <summary>
    /// The instance argument is never read; it only lets the compiler infer T, so x.GetMemberName(o
    /// =&gt; o.Count) works without naming the type.
    /// </summary>
    public static string GetMemberName<T>(this T instance,
                                               Expression<Func<T, object>> expression) {
      return GetMemberName<T>(expression);
    }

    public static string GetMemberName<T>(Expression<Func<T, object>> expression) {
      if (null == expression) {
        throw new ArgumentException("The expression cannot be null.");
      }

      return GetMemberName(expression.Body);
    }

    public static string GetMemberName<T>(this T instance, Expression<Action<T>> expression) {
      return GetMemberName<T>(expression);
    }

    public static string GetMemberName<T>(Expression<Action<T>> expression) {
      if (null == expression) {
        throw new ArgumentException("The expression cannot be null.");
      }

      return GetMemberName(expression.Body);
    }

    /// <summary>
    /// A member access yields its member name and a method call its method name, so o =&gt; o.Name
    /// gives "Name" and o =&gt; o.Save() gives "Save"; any other node, such as a constant, throws.
    /// </summary>
    private static string GetMemberName(Expression expression) {
      if (null == expression) {
        throw new ArgumentException("The expression cannot be null.");
      }

      var memberExpression = expression as MemberExpression;
      if (null != memberExpression) {
        return memberExpression.Member.Name;
      }

      var methodCallExpression = expression as MethodCallExpression;
      if (null != methodCallExpression) {
        return methodCallExpression.Method.Name;
      }

      var unaryExpression = expression as UnaryExpression;
      if (null != unaryExpression) {
        return GetMemberName(unaryExpression);
      }

      throw new ArgumentException("Invalid expression");
    }

    /// <summary>
    /// A Func&lt;T, object&gt; lambda over a value-type member is wrapped in a conversion to
    /// object, so the name sits in the operand; an operand that is neither a call nor a member
    /// access fails the cast with InvalidCastException.
    /// </summary>
    private static string GetMemberName(UnaryExpression unaryExpression) {
      if (unaryExpression.Operand is MethodCallExpression) {
        var methodExpression = (MethodCallExpression)unaryExpression.Operand;
        return methodExpression.Method.Name;
      }

      return ((MemberExpression)unaryExpression.Operand).Member.Name;
    }

    public static void CopyProperty(object dest, object src, string property) {

      BindingFlags flags = BindingFlags.Static |
                          BindingFlags.Instance |
                          BindingFlags.Public |
                          BindingFlags.NonPublic |
                          BindingFlags.GetField |
                          BindingFlags.SetField |
                          BindingFlags.GetProperty |
                          BindingFlags.SetProperty;

      PropertyInfo destProp = dest.GetType().GetProperty(property, flags);
      PropertyInfo srcProp = src.GetType().GetProperty(property, flags);
      

      // Copies only when both runtime types expose the property with exactly the same type;
      // otherwise the call does nothing and reports nothing.
      if (destProp != null && srcProp != null && srcProp.PropertyType == destProp.PropertyType) {
        destProp.SetValue(dest, srcProp.GetValue(src));
      }
    }

    /// <summary>
    /// Returns the value of a property in a given object.
    /// </summary>
    public static object GetValue(object src, string property) {
      BindingFlags flags =
          BindingFlags.Static |
          BindingFlags.Instance |
          BindingFlags.Public |
          BindingFlags.NonPublic |
          BindingFlags.GetField |
          BindingFlags.SetField |
          BindingFlags.GetProperty |
          BindingFlags.SetProperty;

      PropertyInfo srcProp = src.GetType().GetProperty(property, flags);
      if (srcProp != null) {
        return srcProp.GetValue(src);
      }

      // A missing property and a property whose value is null both return null.
      return null;
    }

    public static void SetValue(object src, string property, object value) {
      BindingFlags flags =
          BindingFlags.Static |
          BindingFlags.Instance |
          BindingFlags.Public |
          BindingFlags.NonPublic |
          BindingFlags.GetField |
          BindingFlags.SetField |
          BindingFlags.GetProperty |
          BindingFlags.SetProperty;

      PropertyInfo srcProp = src.GetType().GetProperty(property, flags);
      if (srcProp != null) {
        srcProp.SetValue(src, value);
      }
    }
  }
}
