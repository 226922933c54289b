/*
 * Provides a panel whose data context is a HeadingBiasPanelViewModel created in its constructor.
 * The view model keeps four numeric settings (line heading bias, tie heading bias, line bearing
 * and heading tolerance), each paired with a text property for editing. Setting a number writes
 * formatted text into its partner. Setting text validates it, parses it back into the number and
 * replaces the text with the formatted form. The custom validators accept anything while
 * IsHeadingBiasWanted is false, and toggling that flag or calling Validate re-checks every field.
 */
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using ELREVEX.Infrastructure.StringFormatters;

namespace ELREVEX.Views.Analysis
{
    /// <summary>
    /// Interaction logic for HeadingBiasPanel.xaml
    /// </summary>
    public partial class HeadingBiasPanel : UserControl
    {
        /// <summary>
        /// Returns null when DataContext holds anything other than a HeadingBiasPanelViewModel. The
        /// setter replaces DataContext, so the panel's bindings switch to the new object.
        /// </summary>
        public HeadingBiasPanelViewModel ViewModel
        {
            get { return this.DataContext as HeadingBiasPanelViewModel; }
            set { this.DataContext = value; }
        }


        public HeadingBiasPanel()
        {
            InitializeComponent();
            // Each panel gets its own view model unless a caller assigns a different one
            // afterwards.
            ViewModel = new HeadingBiasPanelViewModel();
        }
    }


    /// <summary>
    /// ObservableValidator runs the CustomValidation methods whenever a property is set with
    /// validation enabled and in ValidateAllProperties, and it reports the results through
    /// GetErrors.
    /// </summary>
    public class HeadingBiasPanelViewModel : ObservableValidator
    {
        private double _lineHeadingBias;
        private double _tieHeadingBias;
        private bool _isHeadingBiasWanted;
        private double _lineBearing;

        public double LineHeadingBias
        {
            get => _lineHeadingBias;
            set
            {
                // Only a changed value rewrites the text, which stops the number and text setters
                // from calling each other endlessly.
                if (SetProperty(ref _lineHeadingBias, value))
                {
                    LineHeadingBiasInput = value.ToString(StringFormats.BiasFormat, CultureInfo.CurrentCulture);
                }
            }
        }

        private string _lineHeadingBiasInput = "0";

        [CustomValidation(typeof(HeadingBiasPanelViewModel), nameof(ValidateLineHeadingBiasInput))]
        public string LineHeadingBiasInput
        {
            get => _lineHeadingBiasInput;
            set
            {
                // The third argument turns on validation, so the text is stored and checked even
                // when it is invalid; text that has not changed returns at once.
                if (!SetProperty(ref _lineHeadingBiasInput, value, true))
                {
                    return;
                }

                // Invalid text stays visible with its error and leaves LineHeadingBias untouched.
                if (GetErrors(nameof(LineHeadingBiasInput)).Any())
                {
                    return;
                }

                // While IsHeadingBiasWanted is false the validator passes everything, so this
                // parse is the only guard: unparsable text is kept but the number does not change.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var newTarget) &&
                    !double.IsNaN(newTarget) && !double.IsInfinity(newTarget))
                {
                    // Example: text for 1.5 sets LineHeadingBias to 1.5, whose setter writes
                    // formatted text back through this setter. That nested pass parses the text
                    // again and stops once the number no longer changes. If the format rounds, the
                    // number ends up as the rounded value parsed from the text.
                    LineHeadingBias = newTarget;
                    // Normalises the text when the number itself was unchanged, for example a
                    // different spelling of the current value; this overload does not validate.
                    SetProperty(ref _lineHeadingBiasInput, newTarget.ToString(StringFormats.BiasFormat, CultureInfo.CurrentCulture), nameof(LineHeadingBiasInput));
                }
            }
        }

        /// <summary>
        /// Called through the attribute with the candidate text. context.ObjectInstance is the view
        /// model, which lets the rule depend on IsHeadingBiasWanted.
        /// </summary>
        public static ValidationResult ValidateLineHeadingBiasInput(string value, ValidationContext context)
        {
            if (context.ObjectInstance is HeadingBiasPanelViewModel vm && !vm.IsHeadingBiasWanted)
            {
                return ValidationResult.Success;
            }

            // Uses the same culture and number style as the setter's parse, so text that validates
            // here also parses there.
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var bias))
            {
                return new ValidationResult("The line heading bias must be a valid number.");
            }
            if (double.IsNaN(bias) || double.IsInfinity(bias))
            {
                return new ValidationResult("The line heading bias must be a valid number.");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Follows the same pattern as the line heading bias: changing the number rewrites
        /// TieHeadingBiasInput, and valid text written there sets this number.
        /// </summary>
        public double TieHeadingBias
        {
            get => _tieHeadingBias;
            set
            {
                if (SetProperty(ref _tieHeadingBias, value))
                {
                    TieHeadingBiasInput = value.ToString(StringFormats.BiasFormat, CultureInfo.CurrentCulture);
                }
            }
        }

        private string _tieHeadingBiasInput = "0";

        [CustomValidation(typeof(HeadingBiasPanelViewModel), nameof(ValidateTieHeadingBiasInput))]
        public string TieHeadingBiasInput
        {
            get => _tieHeadingBiasInput;
            set
            {
                if (!SetProperty(ref _tieHeadingBiasInput, value, true))
                {
                    return;
                }

                if (GetErrors(nameof(TieHeadingBiasInput)).Any())
                {
                    return;
                }

                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var biasNew) &&
                    !double.IsNaN(biasNew) && !double.IsInfinity(biasNew))
                {
                    TieHeadingBias = biasNew;
                    SetProperty(ref _tieHeadingBiasInput, biasNew.ToString(StringFormats.BiasFormat, CultureInfo.CurrentCulture), nameof(TieHeadingBiasInput));
                }
            }
        }

        /// <summary>
        /// Same rule as ValidateLineHeadingBiasInput, with its own message.
        /// </summary>
        public static ValidationResult ValidateTieHeadingBiasInput(string value, ValidationContext context)
        {
            if (context.ObjectInstance is HeadingBiasPanelViewModel vm && !vm.IsHeadingBiasWanted)
            {
                return ValidationResult.Success;
            }

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var bias))
            {
                return new ValidationResult("The tie heading bias must be a valid number.");
            }
            if (double.IsNaN(bias) || double.IsInfinity(bias))
            {
                return new ValidationResult("The tie heading bias must be a valid number.");
            }
            return ValidationResult.Success;
        }


        /// <summary>
        /// The setter re-runs every validator even when the value did not change. Errors appear
        /// when the flag turns on and clear when it turns off, because every validator then returns
        /// success.
        /// </summary>
        public bool IsHeadingBiasWanted
        {
            get => _isHeadingBiasWanted;
            set
            {
                SetProperty(ref _isHeadingBiasWanted, value);
                ValidateAllProperties();
            }
        }

        public double LineBearing
        {
            get => _lineBearing;
            set
            {
                if (SetProperty(ref _lineBearing, value))
                {
                    // Bearing text uses AngleFormat rather than the bias format.
                    LineBearingInput = value.ToString(StringFormats.AngleFormat, CultureInfo.CurrentCulture);
                }
            }
        }

        private string _lineBearingInput = "0";

        [CustomValidation(typeof(HeadingBiasPanelViewModel), nameof(ValidateLineBearingInput))]
        public string LineBearingInput
        {
            get => _lineBearingInput;
            set
            {
                if (!SetProperty(ref _lineBearingInput, value, true))
                    return;

                if (GetErrors(nameof(LineBearingInput)).Any())
                    return;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var lineBearingNew) &&
                    !double.IsNaN(lineBearingNew) && !double.IsInfinity(lineBearingNew))
                {
                    LineBearing = lineBearingNew;
                    SetProperty(ref _lineBearingInput, lineBearingNew.ToString(StringFormats.AngleFormat, CultureInfo.CurrentCulture), nameof(LineBearingInput));
                }
            }
        }

        /// <summary>
        /// With the flag on, accepts -360 to 360 inclusive: "400" fails the range check and "abc"
        /// fails the parse check. This parse passes no explicit number style and uses the current
        /// culture with the default style.
        /// </summary>
        public static ValidationResult ValidateLineBearingInput(string? value, ValidationContext context)
        {
            if (context.ObjectInstance is HeadingBiasPanelViewModel vm && !vm.IsHeadingBiasWanted)
            {
                return ValidationResult.Success;
            }

            if (value is null || !double.TryParse(value, out var bearing) || double.IsNaN(bearing) || double.IsInfinity(bearing))
                return new ValidationResult("The bearing must be a valid number.");
            if (bearing < -360 || bearing > 360)
                return new ValidationResult("The bearing must be between -360 and 360");

            return ValidationResult.Success;
        }

        /// <summary>
        /// The default of 30 matches the initial text "30".
        /// </summary>
        private double _headingTolerance = 30;

        public double HeadingTolerance
        {
            get => _headingTolerance;
            set
            {
                if (SetProperty(ref _headingTolerance, value))
                {
                    HeadingToleranceInput = value.ToString(StringFormats.AngleFormat, CultureInfo.CurrentCulture);
                }
            }
        }

        private string _headingToleranceInput = "30";

        [CustomValidation(typeof(HeadingBiasPanelViewModel), nameof(ValidateHeadingToleranceInput))]
        public string HeadingToleranceInput
        {
            get => _headingToleranceInput;
            set
            {
                if (!SetProperty(ref _headingToleranceInput, value, true))
                    return;

                if (GetErrors(nameof(HeadingToleranceInput)).Any())
                    return;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var toleranceNew) &&
                    !double.IsNaN(toleranceNew) && !double.IsInfinity(toleranceNew))
                {
                    HeadingTolerance = toleranceNew;
                    // The final text uses ToleranceFormat, while the HeadingTolerance setter
                    // writes AngleFormat text, so after an edit the box shows the ToleranceFormat
                    // form.
                    SetProperty(ref _headingToleranceInput, toleranceNew.ToString(StringFormats.ToleranceFormat, CultureInfo.CurrentCulture), nameof(HeadingToleranceInput));
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 90 inclusive; -5 and 95 are rejected with separate messages.
        /// </summary>
        public static ValidationResult ValidateHeadingToleranceInput(string? value, ValidationContext context)
        {
            if (context.ObjectInstance is HeadingBiasPanelViewModel vm && !vm.IsHeadingBiasWanted)
            {
                return ValidationResult.Success;
            }

            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double tolerance)
                || double.IsNaN(tolerance) || double.IsInfinity(tolerance))
            {
                return new ValidationResult("The heading tolerance must be a valid number.");
            }
            if (tolerance < 0)
            {
                return new ValidationResult("The heading tolerance cannot be negative.");
            }
            if (tolerance > 90)
            {
                return new ValidationResult("The heading tolerance cannot exceed 90.");
            }
            return ValidationResult.Success;
        }
        /// <summary>
        /// Runs every validator on demand, including those for fields that were never edited.
        /// </summary>
        public void Validate()
        {
            this.ValidateAllProperties();
        }


    }
}
