using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base clas for parser that read the first line as a header to determine column order.
    /// </summary>
    public abstract class HeaderedParserBase : DelimitedParserBase
    {
        protected HeaderedParserBase()
        {
            // Semicolon is the default; subclasses may override it in their own constructors.
            Delimiter = ';';
        }

        /// <summary>
        /// Determines if this parser can parse the specified line or not.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>If this parser can parse the line.</returns>
        public override bool CanParse(string line)
        {
            // Checking a line rebuilds FoundColumnDefinitions from it, so calling this on a data
            // line replaces the column map from the header.
            return ParseHeader(line);
        }

        /// <summary>
        /// Parses the header.
        /// </summary>
        /// <param name="line">The header line.</param>
        /// <returns>If the header was parsed.</returns>
        private bool ParseHeader(string line)
        {
            // Some headers start with a '/'.
            line = line.TrimStart('/');

            // Matching ignores case and surrounding spaces. Unknown headers become Ignored
            // columns, so the column positions still line up with the tokens.
            var headerList = line.ToUpper().Split(Delimiter).ToList().Select(s => s.Trim());
            FoundColumnDefinitions = new List<IColumnDefinition>();
            foreach (var header in headerList)
            {
                // When two definitions share a header, only the first in the list is used.
                var columnDefinition = AllColumnDefinitions.FirstOrDefault(cd => cd.Header.ToUpper() == header);
                FoundColumnDefinitions.Add(columnDefinition ?? new IgnoredColumnDefinition());
            }

            // Optional columns may be missing, but every required header must be present. Extra
            // columns do not block a match.
            return AllColumnDefinitions.Where(cd => cd.IsRequired).All(cd => headerList.Contains(cd.Header.ToUpper()));
        }

        /// <summary>
        /// Gets the required header.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetRequiredHeader()
        {
            // Lists only the required columns that were found in the header, joined with ", ". If
            // there are none, it returns an empty string.
            return FoundColumnDefinitions.Cast<HeaderedColumnDefinition>().Where(cd => cd.IsRequired).Select(cd => cd.Header)
                .Aggregate("", (sum, next) => sum.Length == 0 ? next : sum + ", " + next);
        }
    }
}
