/*
 * Backs the survey line split dialog. Each numeric setting is edited as text, and each text
 * property validates its raw value. When the text parses to a usable number, the setter writes it
 * onto the shared SplitSurveyLineArgs and rewrites the text in a normalized form. Assigning Args
 * first overlays the last saved settings on it and then refreshes all text from the result. The
 * split command validates every property, saves the settings so the next dialog starts from them,
 * runs the split survey line command with Args and raises OnRequestClose, while reset restores the
 * setting defaults through the same text setters.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Survey;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Properties;
using ELREVEX.Views.Validation.ValidationAttributes;
using Prism.Commands;

namespace ELREVEX.Views.SurveyLineList
{
    /// <summary>
    /// Derives from ObservableValidator so that setters passing true to SetProperty record
    /// per-property validation errors, which HasErrors and ValidateAllProperties then report.
    /// </summary>
    public class LineSplitterViewModel : ObservableValidator
    {
        /// <summary>
        /// Holds the values the split command receives; the properties below read and write its
        /// public fields directly by ref.
        /// </summary>
        private SplitSurveyLineArgs _args = new();
        private string _title = string.Empty;
        /// <summary>
        /// These initial strings are overwritten in the constructor by SynchronizeNumericInputs,
        /// which formats the values of the fresh Args.
        /// </summary>
        private string _lineHeadingInput = "0";
        private string _firstLineNumberInput = "1";
        private string _headingToleranceInput = "20";
        private string _minLineLengthInput = "75";
        private string _turnMarginInput = "10";
        private string _windowSizeInput = "10";

        public LineSplitterViewModel()
        {
            InitializeCommands();
            // Replaces the initial text fields with the formatted values of the new Args and
            // notifies the view.
            SynchronizeNumericInputs();            
        }
        
        public DelegateCommand SplitCommand { get; private set; } = null!;

        public DelegateCommand ResetCommand { get; private set; } = null!;

        /// <summary>
        /// Raised only after a successful split, so the hosting window can close itself.
        /// </summary>
        public event EventHandler? OnRequestClose;

        public string Title
        {
            get { return _title; }
            private set { SetProperty(ref _title, value); }
        }

        public string LineName => Args.Line.LineName;

        public SplitSurveyLineArgs Args
        {
            get => _args;
            set
            {
                // A null Args is rejected before any state changes.
                ArgumentNullException.ThrowIfNull(value);
                // Assigning the instance already held returns early, without reloading settings or
                // raising notifications.
                if (_args == value)
                {
                    return;
                }

                _args = value;
                // Overwrites every public field of the new Args except Line and LineHeading with
                // the last saved settings, so other values the caller set are replaced; this must
                // run before the text is refreshed from Args.
                LoadLastSettings(_args);
                SynchronizeNumericInputs();
                // The inputs were already notified inside SynchronizeNumericInputs; these also
                // cover the properties that read through Args.
                OnPropertyChanged(nameof(Args));
                OnPropertyChanged(nameof(LineName));
                OnPropertyChanged(nameof(LinePrefix));
                OnPropertyChanged(nameof(LineHeadingInput));
                OnPropertyChanged(nameof(FirstLineNumberInput));
                OnPropertyChanged(nameof(HeadingToleranceInput));
                OnPropertyChanged(nameof(MinLineLengthInput));
                OnPropertyChanged(nameof(TurnMarginInput));
                OnPropertyChanged(nameof(WindowSizeInput));
            }
        }

        public string LinePrefix
        {
            get => Args.LinePrefix;
            // Passes a ref to the Args field, so SetProperty writes straight into Args and raises
            // LinePrefix only when the text differs.
            set => SetProperty(ref Args.LinePrefix, value);
        }

        public double LineHeading
        {
            get => Args.LineHeading;
            set
            {
                // Only when the heading actually changes is the text rewritten in 0.## form, e.g.
                // 45.678 is stored in Args but shown as 45.68.
                if (SetProperty(ref Args.LineHeading, value))
                {
                    SetProperty(ref _lineHeadingInput, value.ToString("0.##", CultureInfo.CurrentCulture), nameof(LineHeadingInput));
                }
            }
        }

        /// <summary>
        /// Any range rule comes from this attribute; the setter copies every parseable value to
        /// LineHeading, and Split checks all errors again before use.
        /// </summary>
        [BearingInputValidation]
        public string LineHeadingInput
        {
            get => _lineHeadingInput;
                    set
            {
                // Passing true validates the raw text and stores its errors; an unchanged string
                // stops here, so neither parsing nor Args is touched.
                if (!SetProperty(ref _lineHeadingInput, value, true, nameof(LineHeadingInput)))
                {
                    return;
                }

                // Unparseable text leaves LineHeading at its last good value while the validation
                // error is shown.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var bearing))
                {
                    LineHeading = bearing;
                }
            }
        }

        [CustomValidation(typeof(LineSplitterViewModel), nameof(ValidateFirstLineNumberInput))]
        public string FirstLineNumberInput
        {
            get => _firstLineNumberInput;
                    set
            {
                if (!SetProperty(ref _firstLineNumberInput, value, true, nameof(FirstLineNumberInput)))
                {
                    return;
                }

                // NumberStyles.Integer allows surrounding spaces and a leading sign, so ' 007' is
                // stored as 7 and the text becomes '7'; the second SetProperty skips validation
                // because the raw text already parsed.
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out var firstNumber))
                {
                    Args.FirstLineNumber = firstNumber;
                    SetProperty(ref _firstLineNumberInput, firstNumber.ToString(CultureInfo.CurrentCulture), nameof(FirstLineNumberInput));
                }
            }
        }

        /// <summary>
        /// Called through the CustomValidation attribute above; it only checks that the text is an
        /// integer in the current culture, so any sign or size that fits an int passes.
        /// </summary>
        public static ValidationResult ValidateFirstLineNumberInput(string? value, ValidationContext context)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out _))
            {
                return new ValidationResult("The first line number must be a valid integer.");
            }

            // ValidationResult.Success is null, so the ! only silences the nullable warning; the
            // validator treats null as success.
            return ValidationResult.Success!;
        }

        public double HeadingTolerance
        {
            get => Args.HeadingTolerance;
            // Private because the only writer is HeadingToleranceInput, which checks the range
            // first.
            private set
            {
                if (SetProperty(ref Args.HeadingTolerance, value))
                {
                    SetProperty(ref _headingToleranceInput, value.ToString("0.##", CultureInfo.CurrentCulture), nameof(HeadingToleranceInput));
                }
            }
        }

        [CustomValidation(typeof(LineSplitterViewModel), nameof(ValidateHeadingToleranceInput))]
        public string HeadingToleranceInput
        {
            get => _headingToleranceInput;
                    set
            {
                if (!SetProperty(ref _headingToleranceInput, value, true, nameof(HeadingToleranceInput)))
                {
                    return;
                }

                // The text is stored and validated even when it is out of range, NaN or infinite,
                // but only a finite value passing IsBetween(0, 90) reaches Args, so Args keeps its
                // previous tolerance while the error shows.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var tolerance) && tolerance.IsBetween(0, 90) && !double.IsNaN(tolerance) && !double.IsInfinity(tolerance))
                {
                    HeadingTolerance = tolerance;
                }
            }
        }

        /// <summary>
        /// Checks parsing, then finiteness, then the 0 to 90 range, and returns the first failure;
        /// e.g. '95' parses and is finite, so it fails with the exceed message.
        /// </summary>
        public static ValidationResult ValidateHeadingToleranceInput(string? value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var tolerance))
            {
                return new ValidationResult("The heading tolerance must be a valid number.");
            }

            if (double.IsNaN(tolerance) || double.IsInfinity(tolerance))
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

            return ValidationResult.Success!;
        }

        [CustomValidation(typeof(LineSplitterViewModel), nameof(ValidateMinLineLengthInput))]
        public string MinLineLengthInput
        {
            get => _minLineLengthInput;
            set
            {
                if (!SetProperty(ref _minLineLengthInput, value, true, nameof(MinLineLengthInput)))
                {
                    return;
                }

                // Only finite values are copied to Args and redisplayed with at most two decimals,
                // e.g. '75.004' is stored as 75.004 but shown as '75'.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var minLength) && !double.IsNaN(minLength) && !double.IsInfinity(minLength))
                {
                    Args.MinLineLength = minLength;
                    SetProperty(ref _minLineLengthInput, minLength.ToString("0.##", CultureInfo.CurrentCulture), nameof(MinLineLengthInput));
                }
            }
        }

        /// <summary>
        /// Accepts any finite, non-negative number; zero is allowed and there is no upper bound.
        /// </summary>
        public static ValidationResult ValidateMinLineLengthInput(string? value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var minLength))
            {
                return new ValidationResult("The minimum line length must be a valid number.");
            }

            if (double.IsNaN(minLength) || double.IsInfinity(minLength))
            {
                return new ValidationResult("The minimum line length must be a valid number.");
            }

            if (minLength < 0)
            {
                return new ValidationResult("The minimum line length cannot be negative.");
            }

            return ValidationResult.Success!;
        }

        [CustomValidation(typeof(LineSplitterViewModel), nameof(ValidateTurnMarginInput))]
        public string TurnMarginInput
        {
            get => _turnMarginInput;
            set
            {
                if (!SetProperty(ref _turnMarginInput, value, true, nameof(TurnMarginInput)))
                {
                    return;
                }

                // As with the minimum length, only a finite parsed value reaches Args.TurnMargin,
                // and the text is redisplayed in 0.## form.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var turnMargin) && !double.IsNaN(turnMargin) && !double.IsInfinity(turnMargin))
                {
                    Args.TurnMargin = turnMargin;
                    SetProperty(ref _turnMarginInput, turnMargin.ToString("0.##", CultureInfo.CurrentCulture), nameof(TurnMarginInput));
                }
            }
        }

        /// <summary>
        /// Accepts any finite, non-negative number, zero included.
        /// </summary>
        public static ValidationResult ValidateTurnMarginInput(string? value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var turnMargin))
            {
                return new ValidationResult("The turn margin must be a valid number.");
            }

            if (double.IsNaN(turnMargin) || double.IsInfinity(turnMargin))
            {
                return new ValidationResult("The turn margin must be a valid number.");
            }

            if (turnMargin < 0)
            {
                return new ValidationResult("The turn margin cannot be negative.");
            }

            return ValidationResult.Success!;
        }

        [CustomValidation(typeof(LineSplitterViewModel), nameof(ValidateWindowSizeInput))]
        public string WindowSizeInput
        {
            get => _windowSizeInput;
            set
            {
                if (!SetProperty(ref _windowSizeInput, value, true, nameof(WindowSizeInput)))
                {
                    return;
                }

                // Any integer that parses is copied to Args.WindowSize; the at-least-one rule is
                // enforced only by validation, which Split checks before running.
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out var windowSize))
                {
                    Args.WindowSize = windowSize;
                    SetProperty(ref _windowSizeInput, windowSize.ToString(CultureInfo.CurrentCulture), nameof(WindowSizeInput));
                }
            }
        }

        public static ValidationResult ValidateWindowSizeInput(string? value, ValidationContext context)
        {
            // One check covers both failures, so text that is not an int and an int below 1, such
            // as '0' or '-3', give the same message.
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out var windowSize) || windowSize < 1)
            {
                return new ValidationResult("The window size must be a greater than 0.");
            }

            return ValidationResult.Success!;
        }

        private void InitializeCommands()
        {
            SplitCommand = new DelegateCommand(Split);
            ResetCommand = new DelegateCommand(ResetArgs);
        }

        /// <summary>
        /// Resets the saved user settings to their defaults and then pushes those defaults through
        /// the text setters.
        /// </summary>
        private void ResetArgs()
        {
            SurveyLineSplitterSettings.Default.Reset();
            LoadDefaultSettings();
        }

        private void Split()
        {
            // Validates every property, not just the edited ones, so an untouched field whose
            // current text is invalid still blocks the split.
            Validate();
            if (HasErrors)
            {
                User.ShowMessageBox("Please correct the errors before saving.", "Validation Error");
            }
            else
            {
                // Saving happens only after validation passes, so invalid values never become the
                // settings loaded into the next Args.
                SaveDefaultSettings();
                SurveyCommands.SplitSurveyLineCommand.Execute(Args);
                // Close window
                OnRequestClose?.Invoke(this, EventArgs.Empty);

            }
        }

        /// <summary>
        /// Assigns through the text setters rather than Args, so each value is parsed, validated
        /// and written to Args. A setter given its current text skips all of that, which relies on
        /// the text already mirroring Args. Any exception is swallowed, and values applied before
        /// it stay in place.
        /// </summary>
        public void LoadDefaultSettings()
        {
            try
            {
                SurveyLineSplitterSettings.Default.Reset();
                FirstLineNumberInput = SurveyLineSplitterSettings.Default.FirstLineNumber.ToString(CultureInfo.CurrentCulture);
                HeadingToleranceInput = SurveyLineSplitterSettings.Default.HeadingTolerance.ToString("0.##", CultureInfo.CurrentCulture);
                // LinePrefix has no text form, so it goes straight onto Args.
                LinePrefix = SurveyLineSplitterSettings.Default.LinePrefix;
                MinLineLengthInput = SurveyLineSplitterSettings.Default.MinLineLength.ToString("0.##", CultureInfo.CurrentCulture);
                TurnMarginInput = SurveyLineSplitterSettings.Default.TurnMargin.ToString("0.##", CultureInfo.CurrentCulture);
                WindowSizeInput = SurveyLineSplitterSettings.Default.WindowSize.ToString(CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies each saved setting onto the field of the same name by reflection. Every public
        /// field except LineHeading must have a matching setting of a compatible type, or SetValue
        /// throws. Line and LineHeading come from the caller.
        /// </summary>
        public void LoadLastSettings(SplitSurveyLineArgs args)
        {
            typeof(SplitSurveyLineArgs).GetFields()
                                       .Where(property => property.Name != nameof(SplitSurveyLineArgs.Line) && property.Name != nameof(SplitSurveyLineArgs.LineHeading))
                                       .ToList()
                                       .ForEach(property => property.SetValue(args, SurveyLineSplitterSettings.Default[property.Name]));
        }

        /// <summary>
        /// Mirrors LoadLastSettings: the same fields, Line and LineHeading excluded, are written
        /// into the settings by name from the current Args, and Save persists them for the next
        /// dialog.
        /// </summary>
        public void SaveDefaultSettings()
        {
            typeof(SplitSurveyLineArgs).GetFields()
                                       .Where(property => property.Name != nameof(SplitSurveyLineArgs.Line) && property.Name != nameof(SplitSurveyLineArgs.LineHeading))
                                       .ToList()
                                       .ForEach(property => SurveyLineSplitterSettings.Default[property.Name] = property.GetValue(Args));
            SurveyLineSplitterSettings.Default.Save();
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so no parse round-trip runs
        /// and no validation is recorded; the notifications afterwards make the view reread all six
        /// inputs.
        /// </summary>
        private void SynchronizeNumericInputs()
        {
            // Doubles use 0.## so at most two decimals appear; the integers use plain formatting.
            _lineHeadingInput = Args.LineHeading.ToString("0.##", CultureInfo.CurrentCulture);
            _firstLineNumberInput = Args.FirstLineNumber.ToString(CultureInfo.CurrentCulture);
            _headingToleranceInput = Args.HeadingTolerance.ToString("0.##", CultureInfo.CurrentCulture);
            _minLineLengthInput = Args.MinLineLength.ToString("0.##", CultureInfo.CurrentCulture);
            _turnMarginInput = Args.TurnMargin.ToString("0.##", CultureInfo.CurrentCulture);
            _windowSizeInput = Args.WindowSize.ToString(CultureInfo.CurrentCulture);

            OnPropertyChanged(nameof(LineHeadingInput));
            OnPropertyChanged(nameof(FirstLineNumberInput));
            OnPropertyChanged(nameof(HeadingToleranceInput));
            OnPropertyChanged(nameof(MinLineLengthInput));
            OnPropertyChanged(nameof(TurnMarginInput));
            OnPropertyChanged(nameof(WindowSizeInput));
        }

        /// <summary>
        /// Public wrapper over ValidateAllProperties, which runs every validation attribute and
        /// updates HasErrors.
        /// </summary>
        public void Validate()
        {
            ValidateAllProperties();
        }
    }
}
