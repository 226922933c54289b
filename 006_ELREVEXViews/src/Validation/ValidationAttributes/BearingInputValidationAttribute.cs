/*
 * Checks a bound property's text as a bearing through DataAnnotations: the string must parse to a
 * finite double from -360 to 360 inclusive, so a full turn in either direction is allowed.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Validation.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
public sealed class BearingInputValidationAttribute : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        // Null and non-string values fail here too, as does text that parses to NaN or infinity.
        if (value is string strValue && double.TryParse(strValue, out var numValue) && !double.IsNaN(numValue) && !double.IsInfinity(numValue))
        {
            if (numValue is < (-360) or > 360)
                return new ValidationResult("The bearing must be between -360 and 360");
        }
        else
        {
            return new ValidationResult("The bearing must be a valid number.");
        }

        return ValidationResult.Success;
    }
}
