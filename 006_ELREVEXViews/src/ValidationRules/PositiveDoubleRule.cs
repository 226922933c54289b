/*
 * Holds two binding rules. PositiveDoubleRule accepts a boxed double or numeric text strictly
 * above zero. NonZeroPositiveIntegerRule accepts empty text or an int of at least 1.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules;

public class PositiveDoubleRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        double val;
        // A double that arrives already converted skips parsing; the test !(val > 0) rejects zero
        // and negatives, and also NaN, because NaN compares false.
        if (value is double)
        {
            val = (double)value;
            if (!(val > 0))
            {
                return new ValidationResult(false, "Value must be greater than 0 ");
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }

        try
        {
            // Any other non-string type makes this cast throw InvalidCastException, which the
            // general handler below turns into "Illegal characters found".
            var valueAsString = ((string)value);
            // A null string makes this comparison false and falls through to "Required Field", the
            // same result as empty text.
            if (valueAsString?.Length > 0)
            {
                if (double.TryParse(valueAsString, out val))
                {
                    if (!(val > 0))
                    {
                        return new ValidationResult(false, "Value must be greater than 0 ");
                    }
                    else
                    {
                        return new ValidationResult(true, null);
                    }
                }
                else
                    return new ValidationResult(false, "Value must be a number");
            }

            return new ValidationResult(false, "Required Field");
        }
        catch (NullReferenceException e)
        {
            return new ValidationResult(false, "Required Field");
        }
        catch (Exception e)
        {
            return new ValidationResult(false, "Illegal characters found");
        }
    }
}

class NonZeroPositiveIntegerRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var checkString = ((string)value);
        // Unlike PositiveDoubleRule, empty text passes here; "0" and "-2" fail the number check,
        // and "abc" fails the parse.
        if (checkString.Length > 0)
        {
            int number;
            if (!int.TryParse(checkString, out number))
            {
                return new ValidationResult(false, "Illegal characters in " + (string)value);
            }
            else
            {
                if (number<= 0)
                {
                    return new ValidationResult(false, "Number must be greater than 0" + (string)value);
                }
            }
        }

        return new ValidationResult(true, null);
    }
}
