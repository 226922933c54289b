/*
 * Binding rule that checks int text against inclusive Min and Max: the value's string form must
 * parse as an int and then lie within the bounds, which default to the full int range.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class IntRangeRule : ValidationRule
{
    public int Min { get; set; } = int.MinValue;
    public int Max { get; set; } = int.MaxValue;

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // Decimal text such as "3.0" fails here as not an integer, even though its value is whole.
        if (!int.TryParse(value.ToString(), out int result))
        {
            return new ValidationResult(false, "Not an integer");
        }

        if (result < Min)
        {
            return new ValidationResult(false, $"Minimum is {Min}");
        }

        if (result > Max)
        {
            return new ValidationResult(false, $"Max is {Max}");
        }

        return ValidationResult.ValidResult;
    }
}
