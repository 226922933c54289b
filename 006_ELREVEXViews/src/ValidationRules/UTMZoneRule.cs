/*
 * Binding rule for a positive UTM zone number: null or empty text passes, and any other text must
 * parse as an int from 1 to 60 inclusive.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationRules
{
    class UtmZoneRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = (string)value;
            if (stringValue?.Length > 0)
            {
                if (int.TryParse(stringValue, out int zoneNumber))
                {
                    // Unlike the UTM zone validation attribute, this rule refuses negatives and
                    // zero: "0" and "61" fail, while "60" passes.
                    if (zoneNumber is < 1 or > 60)
                    {
                        return new ValidationResult(false, "Zone must be between 1 and 60 " + (string)value);
                    }
                }
                else
                {
                    return new ValidationResult(false, "Illegal characters in zone " + (string)value);
                }
            }

            return new ValidationResult(true, null);
        }
    }
}
