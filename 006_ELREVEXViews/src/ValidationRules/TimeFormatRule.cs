/*
 * Binding rule that requires a non-empty time string matching ExpectedFormat exactly, read with
 * the current UI culture; each binding can set ExpectedFormat, and it defaults to hours, minutes
 * and seconds.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class TimeFormatRule : ValidationRule
{
    public string ExpectedFormat { get; set; } = "HH:mm:ss";

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var checkString = (string)value;
        if (checkString.Length > 0)
        {
            // The whitespace flags allow spaces around and inside the text, and
            // NoCurrentDateDefault keeps a missing date from being filled with today's; only
            // whether parsing succeeds matters, and the parsed value is discarded.
            const DateTimeStyles dateTimeStyle = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault;
            if (DateTime.TryParseExact(checkString, ExpectedFormat, CultureInfo.CurrentUICulture, dateTimeStyle, out var _))
            {
                return ValidationResult.ValidResult;
            }
            else
            {
                return new ValidationResult(false, "Invalid time format " + (string)value + ". Expected " + ExpectedFormat + " 24h UTC");
            }
        }

        // Empty text is an error here, unlike in TimeRule, where it passes.
        return new ValidationResult(false, "Please enter a time. Expected format " + ExpectedFormat + " 24h UTC");
    }
}
