using System;
using ELREVEX.Infrastructure;

namespace ELREVEX.Parsing.Base
{
    /// <summary>
    /// Base class for delimited column definitions
    /// </summary>
    public abstract class DelimitedColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        protected DelimitedColumnDefinition(string name, int position, bool isRequired = true)
            : base(name, isRequired)
        {
            Position = position;
        }
    }

    /// <summary>
    /// ColumnDefinition for Time delimited parsers
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.DelimitedColumnDefinition" />
    public class TimeDelimitedColumnDefinition : DelimitedColumnDefinition
    {
        /// <summary>
        /// The apply
        /// </summary>
        public Func<TimeSpan, bool> Apply;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeDelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="apply">The apply.</param>
        public TimeDelimitedColumnDefinition(string name, int position, Func<TimeSpan, bool> apply)
            : base(name, position)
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
            // TryParse follows the current culture, so an unreadable field makes the column fail
            // instead of throwing.
            if (TimeSpan.TryParse(s, out time))
            {
                return Apply(time);
            }
            return false;
        }
    }

    /// <summary>
    /// The specialized Time parser for Gem parsers.
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.TimeDelimitedColumnDefinition" />
    public class GemTimeDelimitedColumnDefinition : TimeDelimitedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GemTimeDelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="apply">The apply.</param>
        public GemTimeDelimitedColumnDefinition(string name, int position, Func<TimeSpan, bool> apply) : base(name, position, apply)
        {
            Apply = apply;
        }

        /// <summary>
        /// Parses the specified string.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>System.Boolean.</returns>
        public override bool Parse(string str)
        {
            // sometimes someone sends '" ' to the parser.
            // this trims that so we can parse.
            str = str.Trim();
            // The value needs at least six digits of HHmmss plus a fraction; shorter strings are
            // rejected before Substring can go out of range.
            if (str.Length < 8)
                return false;

            // For example, "123045.50" becomes "12:30:45.50"; everything after the sixth character
            // is treated as seconds.
            var fixedGemTime = $"{str.Substring(0,2)}:{str.Substring(2,2)}:{str.Substring(4)}";
            if (TimeSpan.TryParse(fixedGemTime, out TimeSpan time))
            {
                return Apply(time);
            }
            return false;
        }
    }

    /// <summary>
    /// TimeColumnDefnition for DateTime parser
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.DelimitedColumnDefinition" />
    public class DateTimeDelimitedColumnDefinition : DelimitedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeDelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="apply">The apply.</param>
        public DateTimeDelimitedColumnDefinition(string name, int position, Func<DateTime, bool> apply)
            : base(name, position)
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
            // Parsing follows the current culture, so the same file may read differently on
            // machines with other date settings.
            if (DateTime.TryParse(s, out dateTime))
            {
                return Apply(dateTime);
            }
            return false;
        }
    }

    /// <summary>
    /// Double Delimited Column Definition - parses a double from a delimited field
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.DelimitedColumnDefinition" />
    public class DoubleDelimitedColumnDefinition : DelimitedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleDelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="apply">The apply.</param>
        public DoubleDelimitedColumnDefinition(string name, int position, Func<double, bool> apply)
            : base(name, position)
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
            double number;
            // Culture-dependent: in a locale that uses a comma as the decimal separator, "1.5"
            // will not parse as intended.
            if (double.TryParse(s, out number))
            {
                return Apply(number);
            }
            return false;
        }
    }

    /// <summary>
    /// int64 Delimited Column Definition - parses an int64 from a delimited field
    /// </summary>
    /// <seealso cref="ELREVEX.Parsing.Base.DelimitedColumnDefinition" />
    public class IntDelimitedColumnDefinition : DelimitedColumnDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntDelimitedColumnDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="position">The position.</param>
        /// <param name="apply">The apply.</param>
        public IntDelimitedColumnDefinition(string name, int position, Func<int, bool> apply)
            : base(name, position)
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
            if (int.TryParse(s, out number))
            {
                return Apply(number);
            }
            return false;
        }
    }
}
