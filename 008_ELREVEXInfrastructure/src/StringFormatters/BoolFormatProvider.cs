/*
 * Formats bool values as short text during composite formatting. GetFormat returns this object as
 * the ICustomFormatter, and Format turns a format code into one of a pair of words.
 */
using System.Diagnostics.CodeAnalysis;

namespace ELREVEX.Infrastructure.StringFormatters;

public class BoolFormatProvider : IFormatProvider, ICustomFormatter
{
    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
        // arg must be a bool, and any other type throws at this cast. Trimming lets a code with
        // spaces around it, such as " yn ", still match.
        var b = (bool)arg;
        format = format?.Trim();

        // For example, string.Format(new BoolFormatProvider(), "{0:O}", false) returns "OFF".
        switch (format)
        {
            case "x":
            case "X":
                return b ? "X" : " ";

            case "*":
                return b ? "*" : " ";

            case "o": // lowercase on/off
                return b ? "On" : "Off";

            case "O": // Uppercased
                return b ? "ON" : "OFF";

            case "yn":
                return b ? "Yes" : "No";

            case "YN":
                return b ? "YES" : "NO";

            case "tf":
                return b ? "True" : "False";

            case "TF":
                return b ? "TRUE" : "FALSE";

            // Unknown codes, and a null format, fall back to the value's own formatting.
            default:
                if (arg is IFormattable)
                    return ((IFormattable)arg).ToString(format, formatProvider);

                return arg.ToString();
        }
    }

    public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;
}
