/*
 * Validates a UTM zone typed as text: it must parse as an int, a minus sign is allowed, and zero
 * is refused.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Validation.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class UtmZoneValidationAttribute: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (value is string strValue && int.TryParse(strValue, out int intValue))
        {
            // The accepted values run from -59 to 59 without 0: "60" matches the >= 60 pattern and
            // fails, while "-7" passes.
            if (intValue is <= -60 or >= 60 or 0)
                return new ValidationResult("The UTM zone must be between -60 and 60 and cannot be zero.");
        }
        else
        {
            return new ValidationResult("The UTM zone must be a valid integer.");
        }

        return ValidationResult.Success;
    }
}
