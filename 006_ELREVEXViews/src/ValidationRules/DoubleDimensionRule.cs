/*
 * Binding rule for a dimension that may carry a trailing metre unit: the text passes if it is
 * empty, or if it parses as a double once trailing spaces and 'm' are removed.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class DoubleDimensionRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var checkString = ((string)value);
        // "12.5 m" becomes "12.5" and passes; text made only of 'm' and spaces trims to empty and
        // also passes.
        checkString = checkString.TrimEnd(' ', 'm');
        if (checkString.Length > 0)
        {
            double number = 0;
            if (!double.TryParse(checkString, out number))
            {
                return new ValidationResult(false, "Illegal characters in " + (string)value);
            }
        }

        return new ValidationResult(true, null);
    }
}
