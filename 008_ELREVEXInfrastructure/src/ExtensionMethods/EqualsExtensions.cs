/*
 * Compares two objects of the same class property by property, using reflection over the public
 * instance properties of the declared type T and skipping any property whose name appears in the
 * ignore list.
 */
using System.Reflection;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public class EqualsExtensions
    {
        public EqualsExtensions()
        {
        }

        public static Boolean PublicInstancePropertiesEqual<T>(T self, T to, params String[] ignore) where T : class
        {
            if (self != null && to != null)
            {
                Type type = typeof(T);
                var ignoreList = new List<String>(ignore);
                foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!ignoreList.Contains(pi.Name))
                    {
                        object selfValue = type.GetProperty(pi.Name).GetValue(self, null);
                        object toValue = type.GetProperty(pi.Name).GetValue(to, null);

                        // On object operands this is a reference comparison, so separately boxed
                        // equal values, such as two ints of 5, still reach the Equals check below.
                        if (selfValue != toValue)
                        {
                            // A null self value with a non-null other value counts as a
                            // difference.
                            if (selfValue == null || !selfValue.Equals(toValue))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            // When either argument is null, they are equal only if both are null.
            return self == to;
        }
    }
}
