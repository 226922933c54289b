/*
 * Holds a raw string and a required flag. ValueAsType casts the string with 'as', giving null for
 * an incompatible T.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses
{
    public class ParsedObjectVO
    {
        public string ValueAsString;
        public bool IsRequired;

        public T ValueAsType<T>() where T : class
        {
            return this.ValueAsString as T;
        }
    }
}
