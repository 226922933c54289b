/*
 * Binding rule that parses the value's text as a double and checks it against inclusive Min and
 * Max bounds, which default to the full double range.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class DoubleRangeRule : ValidationRule
{
    public double Min { get; set; } = double.MinValue;
    public double Max { get; set; } = double.MaxValue;

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // A null value gives a null string, which fails the parse and reports "Not a number".
        if (!double.TryParse(value?.ToString(), out var val))
        {
            return new ValidationResult(false, "Not a number");
        }

        // With Min 0 and Max 10, "-1" reports the minimum and "10" passes, because both bounds are
        // inclusive.
        if (val < Min)
        {
            return new ValidationResult(false, $"Minimum is {Min}");
        }

        if (val > Max)
        {
            return new ValidationResult(false, $"Maximum is {Max}");
        }

        return ValidationResult.ValidResult;
    }
}
