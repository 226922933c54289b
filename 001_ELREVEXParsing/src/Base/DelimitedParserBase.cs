using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base class for parsers that parser delimited data.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.MagReadingParserBase" />
    public abstract class DelimitedParserBase : MagReadingParserBase
    {
        /// <summary>
        /// The delimiter
        /// </summary>
        protected char Delimiter = ',';

        /// <summary>
        /// Determines if this parser can parse the specified line or not.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>If this parser can parse the line.</returns>
        public override bool CanParse(string line)
        {
            // There's really no good way to tell if a line can be parsed by
            // a delimited parser, except that the parser returns OK.
            return Parse(line) == OK;
        }

        /// <summary>
        /// Extracts the tokens.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        protected override List<string> ExtractTokens(string line)
        {
            // Quotes are removed before splitting, so a delimiter inside quotes still splits the
            // field.
            return line.Replace("\"","").Split(Delimiter).ToList();
        }
    }
}
