/*
 * Accepts any string that double.TryParse can read, with no range limit, so "5432100.7" passes; a
 * null or non-string value gets the number error.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Validation.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class NorthingValidationAttribute : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (value is string strValue && double.TryParse(strValue, out double doubleValue))
        {
            return ValidationResult.Success;
        }

        return new ValidationResult("The northing must be a valid number.");
    }
}
