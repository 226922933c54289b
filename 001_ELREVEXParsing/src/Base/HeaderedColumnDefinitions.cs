using System;
using ELREVEX.Infrastructure;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base class for column definition that parse from headered parsers.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.ColumnDefinition" />
    public abstract class HeaderedColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        protected HeaderedColumnDefinition(string name, string header, bool isRequired = false) : base(name, isRequired)
        {
            Header = header;
        }
    }

    
    /// <summary>
    /// Column definition for column that couldn't be matched, but there's data to ignore.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class IgnoredColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoredColumnDefinition"/> class.
        /// </summary>
        public IgnoredColumnDefinition() : base("Ignored", "Ignored Column")
        {
        }
    }

    /// <summary>
    /// Column definition for column to be parsed as a double.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class DoubleColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public DoubleColumnDefinition(string name, string header, bool isRequired, Func<double, bool> apply)
            : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<double, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            double value;
            if (double.TryParse(s, out value))
            {
                return Apply(value);
            }
            return false;
        }
    }

    /// <summary>
    /// Column definition to be parsed as TimeSpan
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class TimeSpanColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public TimeSpanColumnDefinition(string name, string header, bool isRequired, Func<TimeSpan, bool> apply)
            : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<TimeSpan, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            TimeSpan value;
            if (TimeSpan.TryParse(s, out value))
            {
                return Apply(value);
            }
            return false;
        }
    }

    /// <summary>
    /// Column Definition for columns parsed as a datetime USA format.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class UsaDateTimeColumnDefinition : HeaderedColumnDefinition
    {
        System.Globalization.DateTimeStyles dateTimeStyles;
        System.Globalization.CultureInfo culture;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsaDateTimeColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public UsaDateTimeColumnDefinition(string name, string header, bool isRequired, Func<DateTime, bool> apply)
            : base(name, header, isRequired)
        {
            Apply = apply;

            // The en-US culture is fixed so that parsing does not depend on the machine's own
            // culture setting.
            culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            dateTimeStyles = System.Globalization.DateTimeStyles.AllowWhiteSpaces;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<DateTime, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            DateTime value;
            // Parsing uses the exact format string shown with en-US culture and allows surrounding
            // whitespace; anything else in the column is rejected.
            if (DateTime.TryParseExact(s, "MM/dd/yyyy", culture, dateTimeStyles, out value))
            {
                return Apply(value);
            }
            return false;
        }
    }

    /// <summary>
    /// Column Definition to parse column as datetime
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class DateTimeColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public DateTimeColumnDefinition(string name, string header, bool isRequired, Func<DateTime, bool> apply)
            : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<DateTime, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            DateTime dateTime;
            // Unlike the USA variant, this parse follows the current culture.
            if (DateTime.TryParse(s, out dateTime))
            {
                return Apply(dateTime);
            }
            return false;
        }
    }

    /// <summary>
    /// Column Definition to Parse a bool from a column
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class BoolColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public BoolColumnDefinition(string name, string header, bool isRequired, Func<bool, bool> apply) : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<bool, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            // The result is always applied, because BoolParse has no failure return here.
            return Apply(Parser.BoolParse(s));
        }
    }

    /// <summary>
    /// Column Definition to Parse a int64 from a column
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class IntColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public IntColumnDefinition(string name, string header, bool isRequired, Func<int, bool> apply) : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<int, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            int number;
            // Values outside the int range fail TryParse, and the column is reported as failed.
            if (int.TryParse(s, out number))
            {
                return Apply(number);
            }
            return false;
        }
    }

    /// <summary>
    /// Parses a string from a column
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.HeaderedColumnDefinition" />
    public class StringColumnDefinition : HeaderedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="header">The header.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        /// <param name="apply">The apply.</param>
        public StringColumnDefinition(string name, string header, bool isRequired, Func<string, bool> apply) : base(name, header, isRequired)
        {
            Apply = apply;
        }

        /// <summary>
        /// Gets the apply.
        /// </summary>
        /// <value>The apply.</value>
        public Func<string, bool> Apply { get; }

        /// <summary>
        /// Parses the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string s)
        {
            return Apply(s);
        }
    }
}
