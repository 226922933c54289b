/*
 * Base for a parser's column descriptors. Each has a fixed name, an optional header text and a
 * required flag, and subclasses supply the Parse step, which reports whether it succeeded.
 */
using System.Diagnostics;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.Parsing
{
    [DebuggerDisplay("{"+nameof(Name)+"}")]
    public abstract class ColumnDefinition : IColumnDefinition
    {
        public string Name { get; }
        public string Header { get; set; }
        public bool IsRequired { get; }

        protected ColumnDefinition(string name, bool isRequired=false)
        {
            Name = name;
            IsRequired = isRequired;
        }

        /// <summary>
        /// Returns an empty token unless a subclass overrides it.
        /// </summary>
        public virtual string ExtractToken(string line)
        {
            return "";
        }

        public abstract bool Parse(string s);
    }
}
