/*
 * Binding rule that passes only a non-empty string; a null value, empty text or any non-string
 * value fails, while whitespace such as " " passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;
public class RequiredFieldRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        if (value is string strValue && strValue.Length > 0)
        {
            return ValidationResult.ValidResult;
        }

        return new ValidationResult(false, "Required Field");
    }
}
