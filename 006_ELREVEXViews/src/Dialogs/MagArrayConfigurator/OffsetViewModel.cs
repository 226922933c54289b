/*
 * Holds a 3D offset as three editable strings for binding, each with a numeric validation rule,
 * alongside parsed X, Y and Z doubles. Each string-change hook updates its double only when
 * parsing succeeds, so invalid text leaves the last good value in place. Position combines the
 * doubles into a float vector and is announced as changed whenever any string changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Mag;
using System.ComponentModel.DataAnnotations;
using System.Numerics;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class OffsetViewModel : ObservableValidator
    {
        [CustomValidation(typeof(OffsetViewModel), nameof(ValidateOffset))]
        [NotifyPropertyChangedFor(nameof(Position))]
        [ObservableProperty]
        string _xString;

        [CustomValidation(typeof(OffsetViewModel), nameof(ValidateOffset))]
        [NotifyPropertyChangedFor(nameof(Position))]
        [ObservableProperty]
        string _yString;

        [CustomValidation(typeof(OffsetViewModel), nameof(ValidateOffset))]
        [NotifyPropertyChangedFor(nameof(Position))]
        [ObservableProperty]
        string _zString;

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>
        /// The static signature is the form CustomValidation requires. Under the current culture,
        /// "1.5" succeeds, while "abc" or an empty string fails.
        /// </summary>
        public static ValidationResult ValidateOffset(string offsetString, ValidationContext context)
        {
            if (double.TryParse(offsetString, out _))
                return ValidationResult.Success;
            else
                return new ValidationResult("Offset must be a numeric value.");
        }

        /// <summary>
        /// Narrowing to float keeps only about seven significant digits.
        /// </summary>
        public Vector3 Position => new Vector3((float)X, (float)Y, (float)Z);

        public OffsetViewModel(Offset3D offset)
        {
            // "#0.00" rounds to two decimals, for example 1.234 becomes "1.23" and 0.5 becomes
            // "0.50". Assigning through the properties runs the change hooks, which fills in X, Y
            // and Z.
            XString = offset.X.ToString("#0.00");
            YString = offset.Y.ToString("#0.00");
            ZString = offset.Z.ToString("#0.00");
        }

        partial void OnXStringChanged(string value)
        {
            // For input such as "abc", X keeps its previous value.
            if (double.TryParse(value, out var x))
                X = x;                
        }

        partial void OnYStringChanged(string value)
        {
            if (double.TryParse(value, out var x))
                Y = x;
        }

        partial void OnZStringChanged(string value)
        {
            if (double.TryParse(value, out var x))
                Z = x;
        }
    }
}
