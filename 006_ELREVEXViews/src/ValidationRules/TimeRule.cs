/*
 * Binding rule that accepts empty text or a time in any of five forms, from hours and minutes
 * alone up to seconds with one to three fractional digits.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class TimeRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var checkString = ((string)value);
        if (checkString.Length > 0)
        {
            string[] formats = { "HH:mm", "HH:mm:ss", "HH:mm:ss.f", "HH:mm:ss.ff", "HH:mm:ss.fff" };
            const DateTimeStyles dateTimeStyle = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault;
            // "14:30" and "14:30:05.25" pass, while "14:30:05.1234" matches none of the forms and
            // fails; the whitespace flags allow spaces around and inside the text.
            if (!DateTime.TryParseExact(checkString, formats, CultureInfo.CurrentUICulture, dateTimeStyle, out var _))
            {
                return new ValidationResult(false, "Invalid time format in " + (string)value + ". Expected HH:mm:ss 24h UTC");
            }
        }

        return new ValidationResult(true, null);
    }
}
