/*
 * Binding rule for whole numbers that may be zero: empty text passes, and any other text must
 * parse as an int that is not negative.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

class PositiveIntegerRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        string checkString = ((string)value);
        if (checkString.Length > 0)
        {
            int number;
            if (!int.TryParse(checkString, out number))
            {
                return new ValidationResult(false, "Expecting integer: Illegal characters in " + (string)value);
            }
            else
            {
                // Only values below zero fail, so "0" passes while "-3" gets the positive-number
                // message.
                if (number < 0)
                {
                    return new ValidationResult(false, "Number must be positive " + (string)value);
                }
            }
        }

        return new ValidationResult(true, null);
    }
}
