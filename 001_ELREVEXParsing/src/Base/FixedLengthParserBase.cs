using System;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base class for parsers that parse fixed length data.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.MagReadingParserBase" />
    public abstract class FixedLengthParserBase : MagReadingParserBase
    {
        /// <summary>
        /// The total line length
        /// </summary>
        protected int TotalLineLength;

        /// <summary>
        /// Determines whether this parser can parse the specified line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>true if this parser can parse the line; otherwise, false.</returns>
        public override bool CanParse(string line)
        {
            // No good way of determine if this will parse a line other than
            // checking the total line length.
            return line.Length == TotalLineLength;
        }

        #region methods used for values that are different per parser
        /// <summary>
        /// Sets the date time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>System.Boolean.</returns>
        protected bool SetDateTime(DateTime dateTime)
        {
            // Only the magnetic reading gets the time; GPS time is left untouched.
            MagReading.ReadingTime = dateTime;
            return true;
        }
        #endregion

    }
}
