using System;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base class for Fixed Length column definitions
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.ColumnDefinition" />
    public abstract class FixedLengthColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Gets the start position.
        /// </summary>
        /// <value>The start position.</value>
        public int StartPosition { get; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedLengthColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        protected FixedLengthColumnDefinition(string name, int start, int length, bool isRequired = true)
            : base(name, isRequired)
        {
            StartPosition = start;
            Length = length;
        }

        /// <summary>
        /// Extracts the token.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>System.String.</returns>
        public override string ExtractToken(string line)
        {
            // A line too short for the whole field gives an empty token, which the numeric and
            // date parsers reject. The string parser still passes it on to Apply.
            if (line.Length < StartPosition + Length)
            {
                return "";
            }
            return line.Substring(StartPosition, Length);
        }
    }

    /// <summary>
    /// Time Span Fixed Length
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.FixedLengthColumnDefinition" />
    public class TimeSpanFixedLengthColumnDefinition : FixedLengthColumnDefinition
    {
        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<TimeSpan, bool> Apply { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanFixedLengthColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="apply">The apply.</param>
        public TimeSpanFixedLengthColumnDefinition(string name, int start, int length, Func<TimeSpan, bool> apply) : base(name, start, length)
        {
            Apply = apply;
        }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            TimeSpan time;
            if (TimeSpan.TryParse(s, out time))
            {
                return Apply(time);
            }
            return false;
        }
    }

    /// <summary>
    /// DateTime Fixed length Column Definition
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.FixedLengthColumnDefinition" />
    public class DateTimeFixedLengthColumnDefinition : FixedLengthColumnDefinition
    {
        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<DateTime, bool> Apply { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeFixedLengthColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="apply">The apply.</param>
        public DateTimeFixedLengthColumnDefinition(string name, int start, int length, Func<DateTime, bool> apply) : base(name, start, length)
        {
            Apply = apply;
        }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            DateTime dateTime;
            if (DateTime.TryParse(s, out dateTime))
            {
                return Apply(dateTime);
            }
            return false;
        }
    }

    /// <summary>
    /// Double Fixed Length ColumnDefinition
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.FixedLengthColumnDefinition" />
    public class DoubleFixedLengthColumnDefinition : FixedLengthColumnDefinition
    {
        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<double, bool> Apply { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleFixedLengthColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="apply">The apply.</param>
        public DoubleFixedLengthColumnDefinition(string name, int start, int length, Func<double, bool> apply) : base(name, start, length)
        {
            Apply = apply;
        }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            double number;
            if (double.TryParse(s, out number))
            {
                return Apply(number);
            }
            return false;
        }
    }

    /// <summary>
    /// String Fixed Length Column Definition
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.FixedLengthColumnDefinition" />
    public class StringFixedLengthColumnDefinition : FixedLengthColumnDefinition
    {
        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<string, bool> Apply { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringFixedLengthColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="apply">The apply.</param>
        public StringFixedLengthColumnDefinition(string name, int start, int length, Func<string, bool> apply) : base(name, start, length)
        {
            Apply = apply;
        }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            // No conversion is done: padding inside the fixed field reaches Apply unchanged.
            return Apply(s);
        }
    }
}
