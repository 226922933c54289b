/*
 * Validates a length entered as text: it must parse to a finite double greater than zero.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Validation.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
public sealed class LineLengthInputValidationAttribute : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (value is string strValue && double.TryParse(strValue, out var numValue) && !double.IsNaN(numValue) && !double.IsInfinity(numValue))
        {
            // Zero is rejected along with negatives, so "0" fails while "0.001" passes; text that
            // parses to NaN or infinity has already failed the parse test above.
            if (numValue <= 0)
            {
                return new ValidationResult("The length must be a positive number.");
            }
        }
        else
        {
            return new ValidationResult("The length must be a valid number.");
        }

        return ValidationResult.Success;
    }
}
