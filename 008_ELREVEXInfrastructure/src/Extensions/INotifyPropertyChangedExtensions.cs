/*
 * Raises a PropertyChanged handler with the name read from a lambda such as () => Name. A null
 * handler means there are no subscribers, so nothing is raised.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ELREVEX.Infrastructure.Extensions
{
    public static class INotifyPropertyChangedExtensions
    {
        public static void OnPropertyChanged<T>(this INotifyPropertyChanged @this, PropertyChangedEventHandler propertyChanged, Expression<Func<T>> propertyExpr)
        {
            if (propertyChanged == null)
            {
                return;
            }

            // Throws InvalidCastException if the lambda body is not a plain member access.
            var memberExpression = (MemberExpression)propertyExpr.Body;
            var e = new PropertyChangedEventArgs(memberExpression.Member.Name);
            propertyChanged(@this, e);
        }
    }
}
