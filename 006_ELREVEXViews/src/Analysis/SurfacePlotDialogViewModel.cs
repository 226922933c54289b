/*
 * Backs a dialog that configures a surface plot of survey data, including the grid cell size,
 * blanking distance, colour limits, illumination, gradient slots, survey-line selection and the
 * series to plot. Each text box is bound to a string "Input" property that validates the user's
 * text. Only valid text is parsed into the matching double property, which formats the value back
 * into its Input string. Settings are kept per image type in RecentArgs. Changing
 * SelectedGeoImageType saves the current fields into the old type's args, copies the shared fields
 * into the new type's args, and loads them through LoadFrom. SaveTo writes the fields back out. A
 * performance-balance slider from 0 to 10 picks the grid interval on a log scale between a fine
 * limit and a coarse limit, both taken from the selected region and the line spacing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Comparers;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.Analysis
{
    public partial class SurfacePlotDialogViewModel : ObservableValidator, ISurfacePlotDialogModel
    {
        // Core properties
        [ObservableProperty]
        private bool _showSurveyLineSelect;

        /// <summary>
        /// Turning line selection off also hides the line picker, because ShowSurveyLineSelect is
        /// recomputed from this flag and the line count.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowSurveyLineSelect))]
        private bool _allowSurveyLineSelection = true;

        /// <summary>
        /// Name given to the produced image; it is copied between image types and into the args by
        /// SaveTo.
        /// </summary>
        [ObservableProperty] private string imageName = string.Empty;
        [ObservableProperty] private string notes = string.Empty;
        /// <summary>
        /// Nullable so it can bind to a three-state check box. SaveTo treats null as false, and
        /// intensity is only range-checked when this is true.
        /// </summary>
        [ObservableProperty] private bool? isIlluminated = false;
        /// <summary>
        /// Output resolution of the image.
        /// </summary>
        [ObservableProperty] private double dpi = 200;
        /// <summary>
        /// Units label shown for the current plot, set from the new image type's Units on every
        /// type switch.
        /// </summary>
        [ObservableProperty] private string _plotUnits = "nT";
        /// <summary>
        /// Number of grid cells across the selected region, computed in UpdateGridDimensions as the
        /// region's UTM width divided by GridInterval.
        /// </summary>
        [ObservableProperty] private double gridWidth;
        [ObservableProperty] private double gridHeight;
        /// <summary>
        /// Slider position from 0 (finest grid) to 10 (coarsest grid). Once fields are initialized,
        /// each change recomputes GridInterval in TweakPerformance.
        /// </summary>
        [ObservableProperty] private double _performanceBalance = 5;

        // Line parameters
        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateHeadingBiasViewModel))]
        public HeadingBiasPanelViewModel HeadingBiasViewModel { get; set; }

        /// <summary>
        /// Validates the nested heading-bias panel as one property of this model, so its errors
        /// block submission like any other field. Calling value.Validate first refreshes the
        /// panel's own error state before HasErrors is read.
        /// </summary>
        public static ValidationResult ValidateHeadingBiasViewModel(
            HeadingBiasPanelViewModel value, ValidationContext context)
        {
            value.Validate();
            if (value.HasErrors)
                return new ValidationResult(
                    "The heading bias values are invalid.");
            return ValidationResult.Success;
        }
        /// <summary>
        /// Tells whether base-station correction has been applied to the data; clearing it also
        /// clears the wish to apply it.
        /// </summary>
        [ObservableProperty] private bool isBaseStationCorrectionApplied;
        [ObservableProperty] private bool isBaseStationCorrectionWanted = true;
        /// <summary>
        /// Nullable for three-state binding. Its change handler forces it back to false unless the
        /// reading filter is LinesOnly, and SaveTo stores null as false.
        /// </summary>
        [ObservableProperty] private bool? _isMagLineLevellingWanted = false;
        /// <summary>
        /// True only while the reading filter is LinesOnly; on an image type switch it also
        /// requires the loaded args to allow levelling.
        /// </summary>
        [ObservableProperty] private bool _canLevelMags;
        /// <summary>
        /// Line view models shown in the picker. Replacing the collection moves the
        /// CollectionChanged subscription to the new instance, and adding or removing items re-runs
        /// the visibility and selection logic.
        /// </summary>
        [ObservableProperty, CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateSurveyLineVMs))] private ObservableCollection<SurveyLineVM> _surveyLineVMs = new();
        /// <summary>
        /// Numeric line spacing. It seeds the blanking distance (twice this value) and the fine end
        /// of the grid-interval range.
        /// </summary>
        private double _lineSpacing = 10;
        private string _lineSpacingInput = "10.0";

        /// <summary>
        /// Interpolation tension passed straight through to the args on save and load, with no
        /// validation in this model.
        /// </summary>
        public double Tension
        {
            get => _tension;
            set => SetProperty(ref _tension, value);
        }

        private double _tension = 0.25;

        // Mag type properties             
        [ObservableProperty]
        private ReadingFilter _readingFilter;

        /// <summary>
        /// Image type whose settings are being edited. Changes go through
        /// OnSelectedGeoImageTypeChanged, which swaps the stored args, so LoadFrom writes the
        /// backing field directly to avoid re-entering that switch.
        /// </summary>
        [ObservableProperty]
        private GeoImageType _selectedGeoImageType = GeoImageTypes.Field;

        /// <summary>
        /// Last-used settings for each image type, so switching away and back restores that type's
        /// fields. Entries are created on demand by GetOrCreateArgs.
        /// </summary>
        [ObservableProperty]
        private Dictionary<GeoImageType, SurfacePlotArgs> _recentArgs = new();

        // Data properties
        [ObservableProperty]
        private bool? isScaleConstrained = false;

        [ObservableProperty] private bool isLinearScale = true;

        /// <summary>
        /// Largest grid edge in cells. The finest allowed interval for a region is its longest UTM
        /// edge divided by this, for example 20000 / 5000 = 4.
        /// </summary>
        private const int MaxImageSize = 5000;
        /// <summary>
        /// Smallest grid edge in cells. The coarsest interval in TweakPerformance is the longest
        /// edge divided by this, for example 2000 / 10 = 200.
        /// </summary>
        private const int MinImageSize = 10;
        /// <summary>
        /// Floor for the automatically chosen grid interval, applied after rounding.
        /// </summary>
        private const double MinCellSize = 0.1;
        private const double LineToIntervalRatio = 0.2; // Line spacing to grid interval ratio
        /// <summary>
        /// Each numeric setting keeps a parsed value and the raw text the user typed. The text may
        /// hold invalid input while the value keeps the last valid number.
        /// </summary>
        private double _blankingDistance = 5;
        private string _blankingDistanceInput = "5.0";
        private double _gridInterval = 100;
        private string _gridIntervalInput = "100.0";
        private double _lowerLimit;
        private double _upperLimit = 60000;
        private string _upperLimitInput = "60000";
        private string _lowerLimitInput = "0";
        private double _lightAngle = 45;
        private string _lightAngleInput = "45.0";
        private double _lightIntensity = 1;
        private string _lightIntensityInput = "1.0";

        // Base data properties
        [ObservableProperty]
        private ObservableCollection<AnalysisSeries> _seriesList = new();
        /// <summary>
        /// Series grouped for the tree view. The attached validator requires at least one selected
        /// series only when the image type is CustomSeries.
        /// </summary>
        [ObservableProperty, CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateSelectedSeries))] 
        private ObservableCollection<SeriesCategoryVm> _categories = new();
        [ObservableProperty]
        private ObservableCollection<AnalysisSeries> _selectedSeries = new();
        
        // Gradient slot properties
        [ObservableProperty]
        private ObservableCollection<string> _magSlotIds = new();

        /// <summary>
        /// Requires at least one selected line, but only when the reading filter is LinesOnly. A
        /// null collection yields a null Any result, which passes, as does any other filter or a
        /// different owning object.
        /// </summary>
        public static ValidationResult ValidateSurveyLineVMs(ObservableCollection<SurveyLineVM> value, ValidationContext context)
        {
            if (context.ObjectInstance is not SurfacePlotDialogViewModel plotVm) return ValidationResult.Success;

            if (plotVm.ReadingFilter == ReadingFilter.LinesOnly)
            {
                var atLeastOneSelected = value?.Any(slvm => slvm.IsSelected);

                if (atLeastOneSelected.HasValue && !atLeastOneSelected.Value)
                    return new ValidationResult("Please select at least 1 survey line.");
            }

            return ValidationResult.Success;
        }
        /// <summary>
        /// Any add, remove or reset on the line collection refreshes the picker's visibility and
        /// re-applies the stored selection to the current items.
        /// </summary>
        private void SurveyLineVMs_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetShowSurveyLines();
            SelectSurveyLineVms();
        }

        private void SetShowSurveyLines()
        {
            // The null-conditional comparison is false for a null collection, so the picker is
            // hidden when there are no lines.
            ShowSurveyLineSelect = AllowSurveyLineSelection && SurveyLineVMs?.Count > 0;
        }

        /// <summary>
        /// Marks each line view model as selected when its Id appears in the args' SelectedLines.
        /// With no args given, it uses the stored args of the current image type, so RecentArgs
        /// must already hold an entry for that type.
        /// </summary>
        private void SelectSurveyLineVms(SurfacePlotArgs args = null)
        {
            args = args ?? RecentArgs[SelectedGeoImageType];
            var lines = args.SelectedLines;
            foreach (var line in SurveyLineVMs)
            {
                var isSelected = lines.Any(c => c.Id == line.SurveyLineVO.Id);
                line.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Args for the current image type. Reading this creates and stores an empty entry if none
        /// exists yet.
        /// </summary>
        public SurfacePlotArgs CurrentArgs => GetOrCreateArgs(SelectedGeoImageType);

        /// <summary>
        /// The args stored for the type; missing or null args are replaced by new ones first.
        /// </summary>
        private SurfacePlotArgs GetOrCreateArgs(GeoImageType type) =>
            RecentArgs.TryGetValue(type, out var args) && args != null
                ? args
                : RecentArgs[type] = new SurfacePlotArgs();

        /// <summary>
        /// Creates the heading-bias panel up front, so validation and LoadFrom can always read it.
        /// </summary>
        public SurfacePlotDialogViewModel()
        {
            HeadingBiasViewModel = new HeadingBiasPanelViewModel();
        }

        public double LineSpacing
        {
            get => _lineSpacing;
            set
            {
                // SetProperty returns false for an unchanged value, which stops the round trip
                // between this setter and LineSpacingInput.
                if (SetProperty(ref _lineSpacing, value))
                {
                    // Writes back the canonical text. For example, typed "10" parses to 10, and
                    // this line turns the text into "10.0"; the nested set parses 10 again, finds
                    // no change and stops.
                    LineSpacingInput = value.ToString("0.0####", CultureInfo.CurrentCulture);
                    // Retunes the blanking distance and grid interval only after LoadFrom has
                    // finished, so loading saved args does not overwrite their stored values.
                    if (AreFieldsInitialized) TweakPerformance();
                }
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateLineSpacingInput))]
        public string LineSpacingInput
        {
            get => _lineSpacingInput;
            // Stores and validates the text, then assigns LineSpacing only when the text has no
            // errors and parses to a finite number.
            set => TryUpdateNumericPropertyFromInput(
                value,
                nameof(LineSpacingInput),
                ref _lineSpacingInput,
                val => LineSpacing = val);
        }

        /// <summary>
        /// Rejects text that does not parse in the current culture, NaN or infinity, and zero or
        /// negative spacing.
        /// </summary>
        public static ValidationResult ValidateLineSpacingInput(string value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The line spacing must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The line spacing must be a valid number.");
            if (result <= 0)
                return new ValidationResult("The line spacing must be greater than 0.");
            return ValidationResult.Success;
        }

        public double BlankingDistance
        {
            get => _blankingDistance;
            set
            {
                // Reformats the input text only on a real change, so an equal value leaves the
                // user's text as typed.
                if (SetProperty(ref _blankingDistance, value))
                    BlankingDistanceInput = value.ToString("0.0####", CultureInfo.CurrentCulture);
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateBlankingDistanceInput))]
        public string BlankingDistanceInput
        {
            get => _blankingDistanceInput;
            set => TryUpdateNumericPropertyFromInput(
                value,
                nameof(BlankingDistanceInput),
                ref _blankingDistanceInput,
                val => BlankingDistance = val);
        }

        /// <summary>
        /// Zero is allowed here, unlike line spacing; only negative, non-numeric or non-finite text
        /// is rejected.
        /// </summary>
        public static ValidationResult ValidateBlankingDistanceInput(string value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The blanking distance must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The blanking distance must be a valid number.");
            if (result < 0)
                return new ValidationResult("The blanking distance must be 0 or greater.");
            return ValidationResult.Success;
        }

        public double GridInterval
        {
            get => _gridInterval;
            set
            {
                // Equality is decided by the DecimalPlaceComparer instance, so the input text is
                // reformatted only when that comparer sees a change.
                if (SetProperty(ref _gridInterval, value, new DecimalPlaceComparer(2)))
                    GridIntervalInput = value.ToString("0.0####", CultureInfo.CurrentCulture);
                // Runs even when SetProperty reports no change, so the grid size and its
                // validation stay current with SelectedRegion.
                UpdateGridDimensions();
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateGridIntervalInput))]
        public string GridIntervalInput
        {
            get => _gridIntervalInput;
            set => TryUpdateNumericPropertyFromInput(
                value,
                nameof(GridIntervalInput),
                ref _gridIntervalInput,
                val => GridInterval = val);
        }

        /// <summary>
        /// The dimension check rejects any interval that leaves fewer than one cell along either
        /// edge. For example, a 2000 by 1000 region with an interval of 1500 gives a GridHeight of
        /// about 0.67.
        /// </summary>
        public static ValidationResult ValidateGridIntervalInput(string value, ValidationContext context)
        {
            var vm = context.ObjectInstance as SurfacePlotDialogViewModel;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The grid interval must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The grid interval must be a valid number.");
            if (vm is not null)
            {
                // Reads the GridWidth and GridHeight already computed by UpdateGridDimensions, not
                // the value being validated. The result is therefore correct only after those are
                // refreshed, which UpdateGridDimensions does before revalidating.
                if (vm.GridWidth < 1 || vm.GridHeight < 1)
                    return new ValidationResult(
                        "The plot dimensions are too small.\r\n  Try a smaller grid cell size or select a larger area.");
            }

            if (result <= 0)
                return new ValidationResult("The grid interval must be greater than 0.");
            return ValidationResult.Success;
        }

        public double UpperLimit
        {
            get => _upperLimit;
            set
            {
                if (SetProperty(ref _upperLimit, value))
                    UpperLimitInput = value.ToString("0.0####", CultureInfo.CurrentCulture);
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateUpperLimitInput))]
        public string UpperLimitInput
        {
            get => _upperLimitInput;
            set
            {
                // Validates the new text, then revalidates the lower limit, because whether one
                // limit is valid depends on the other.
                if (!SetProperty(ref _upperLimitInput, value, true))
                    return;
                ValidateProperty(LowerLimitInput, nameof(LowerLimitInput));
                // Invalid text leaves UpperLimit at its last good value.
                if (GetErrors(nameof(UpperLimitInput)).Any()) return;
                {
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var val) &&
                        !double.IsNaN(val) && !double.IsInfinity(val))
                        UpperLimit = val;
                }
            }
        }

        /// <summary>
        /// Validates only when the owner's scale is constrained. The upper limit must then parse to
        /// a finite number strictly above a parseable lower limit; an unparseable lower limit skips
        /// that comparison.
        /// </summary>
        public static ValidationResult ValidateUpperLimitInput(string value, ValidationContext context)
        {
            if (context.ObjectInstance is not SurfacePlotDialogViewModel
                { IsScaleConstrained: true } vm) return ValidationResult.Success;

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The upper limit must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The upper limit must be a valid number.");

            if (vm is not null && TryParseLimit(vm.LowerLimitInput, out var lower) && result <= lower)
                return new ValidationResult("The upper limit must be greater than the lower limit.");

            return ValidationResult.Success;
        }

        public double LowerLimit
        {
            get => _lowerLimit;
            set
            {
                if (SetProperty(ref _lowerLimit, value))
                    LowerLimitInput = value.ToString("0.0####", CultureInfo.CurrentCulture);
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateLowerLimitInput))]
        public string LowerLimitInput
        {
            get => _lowerLimitInput;
            set
            {
                // Mirrors UpperLimitInput: it stores and validates the text, rechecks the partner
                // limit, and parses only error-free text into LowerLimit.
                if (!SetProperty(ref _lowerLimitInput, value, true))
                    return;
                ValidateProperty(UpperLimitInput, nameof(UpperLimitInput));
                if (GetErrors(nameof(LowerLimitInput)).Any()) return;
                {
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var val) &&
                        !double.IsNaN(val) && !double.IsInfinity(val))
                        LowerLimit = val;
                }
            }
        }

        /// <summary>
        /// Same rule as the upper limit from the other side: equal limits fail. For example, 100
        /// and 100 give an error on both inputs.
        /// </summary>
        public static ValidationResult ValidateLowerLimitInput(string value, ValidationContext context)
        {
            if (context.ObjectInstance is not SurfacePlotDialogViewModel
                { IsScaleConstrained: true } vm) return ValidationResult.Success;

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The lower limit must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The lower limit must be a valid number.");

            if (vm is not null && TryParseLimit(vm.UpperLimitInput, out var upper) && upper <= result)
                return new ValidationResult("The lower limit must be less than the upper limit.");

            return ValidationResult.Success;
        }
        /// <summary>
        /// Shared by both limit validators to read the partner field's text as a finite number.
        /// </summary>
        private static bool TryParseLimit(string input, out double result) =>
            double.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out result) &&
            !double.IsNaN(result) && !double.IsInfinity(result);

        public double LightAngle
        {
            get => _lightAngle;
            set
            {
                if (SetProperty(ref _lightAngle, value))
                    LightAngleInput = value.ToString("0.0", CultureInfo.CurrentCulture);
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateLightAngleInput))]
        public string LightAngleInput
        {
            get => _lightAngleInput;
            set => TryUpdateNumericPropertyFromInput(
                value,
                nameof(LightAngleInput),
                ref _lightAngleInput,
                val => LightAngle = val);
        }

        public static ValidationResult ValidateLightAngleInput(string value, ValidationContext context)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return new ValidationResult("The light angle must be a valid number.");
            if (double.IsNaN(result) || double.IsInfinity(result))
                return new ValidationResult("The light angle must be a valid number.");
            return ValidationResult.Success;
        }

        /// <summary>
        /// Validated directly as a double, with no text input. Setting it validates it at once
        /// through the true argument to SetProperty.
        /// </summary>
        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateLightIntensityInput))]
        public double LightIntensity
        {
            get => _lightIntensity;
            set => SetProperty(ref _lightIntensity, value, true);
        }

        /// <summary>
        /// Rejects NaN or infinity always. The range check applies only when illumination is on,
        /// and it accepts values above 0 up to and including 1.
        /// </summary>
        public static ValidationResult ValidateLightIntensityInput(double value, ValidationContext context)
        {
            var vm = context.ObjectInstance as SurfacePlotDialogViewModel;
            if (double.IsNaN(value) || double.IsInfinity(value))
                return new ValidationResult("The light intensity must be a valid number.");
            if (vm?.IsIlluminated == true && (value <= 0 || value > 1))
                return new ValidationResult("The light intensity must be between 0 and 1.");
            return ValidationResult.Success;
        }

        /// <summary>
        /// Survey area in UTM extents. When null, grid dimensions are not updated, automatic tuning
        /// stops after the blanking step, and the balance computation returns 0.5.
        /// </summary>
        public GeoBounds SelectedRegion { get; set; }

        /// <summary>
        /// False while LoadFrom is assigning fields. It stops automatic retuning and makes SaveTo
        /// return its args untouched.
        /// </summary>
        public bool AreFieldsInitialized { get; private set; }

        partial void OnPerformanceBalanceChanged(double value)
        {
            if (AreFieldsInitialized) TweakPerformance();
        }

        partial void OnAllowSurveyLineSelectionChanged(bool value)
        {
            SetShowSurveyLines();
        }

        /// <summary>
        /// Runs before the backing field changes, so _surveyLineVMs still holds the old collection
        /// and its handler can be removed before the new one is hooked.
        /// </summary>
        partial void OnSurveyLineVMsChanging(ObservableCollection<SurveyLineVM> value)
        {
            if (_surveyLineVMs != null) _surveyLineVMs.CollectionChanged -= SurveyLineVMs_CollectionChanged;
            if (value != null) value.CollectionChanged += SurveyLineVMs_CollectionChanged;
        }
        partial void OnSurveyLineVMsChanged(ObservableCollection<SurveyLineVM> value)
        {
            SetShowSurveyLines();
            SelectSurveyLineVms();
        }

        /// <summary>
        /// Swaps the stored args for the new type, then allows levelling only when lines are
        /// filtered and the new args allow it.
        /// </summary>
        partial void OnSelectedGeoImageTypeChanged(GeoImageType oldValue, GeoImageType newValue)
        {
            var args = SwitchImageType(oldValue, newValue, SelectedRegion);
            CanLevelMags = ReadingFilter == ReadingFilter.LinesOnly && args.CanLevelMags;
        }

        partial void OnIsBaseStationCorrectionAppliedChanged(bool value)
        {
            // Correction cannot be wanted for data that has not had it applied, so clearing
            // Applied also clears Wanted.
            if (!value) IsBaseStationCorrectionWanted = false;
        }

        partial void OnIsMagLineLevellingWantedChanged(bool? value)
        {
            // Levelling is only meaningful for LinesOnly, so any attempt to set it under another
            // filter is reset to false.
            if (ReadingFilter != ReadingFilter.LinesOnly)
                IsMagLineLevellingWanted = false;
        }

        /// <summary>
        /// Both overloads of this partial run on each change; this one revalidates only the upper
        /// limit input.
        /// </summary>
        partial void OnIsScaleConstrainedChanged(bool? value)
        {
            ValidateProperty(UpperLimitInput, nameof(UpperLimitInput));
        }

        partial void OnIsScaleConstrainedChanged(bool? oldValue, bool? newValue)
        {
            // Revalidate when toggling, because input errors are cleared when disabled
            ValidateProperty(LowerLimitInput, nameof(LowerLimitInput));
            ValidateProperty(UpperLimitInput, nameof(UpperLimitInput));
        }

        partial void OnReadingFilterChanged(ReadingFilter value)
        {
            CanLevelMags = value == ReadingFilter.LinesOnly;
        }

        /// <summary>
        /// Unhooks the old collection before the swap; the Changed handler hooks the new one and
        /// rebuilds the categories.
        /// </summary>
        partial void OnSeriesListChanging(ObservableCollection<AnalysisSeries> oldValue, ObservableCollection<AnalysisSeries> newValue)
        {
            if (oldValue != null) oldValue.CollectionChanged -= SeriesList_CollectionChanged;
        }

        partial void OnSeriesListChanged(ObservableCollection<AnalysisSeries> value)
        {
            value.CollectionChanged += SeriesList_CollectionChanged;
            InitSeriesCatagories(value);
        }


        /// <summary>
        /// Raised when TweakPerformance rewrites the blanking distance from the line spacing.
        /// </summary>
        public event EventHandler SearchRadiusAutoChanged;
        /// <summary>
        /// Raised when TweakPerformance picks a new grid interval.
        /// </summary>
        public event EventHandler GridIntervalAutoChanged;

        /// <summary>
        /// Whole-cell text of the grid size, for example "100 X 50"; notification is raised by
        /// UpdateGridDimensions.
        /// </summary>
        public string GridDimensions => $"{GridWidth:F0} X {GridHeight:F0}";

        /// <summary>
        /// Sets the blanking distance to twice the line spacing, then maps PerformanceBalance from
        /// 0 to 10 onto a grid interval on a log scale. For example, a 2000 by 1000 region with
        /// line spacing 10: fine end = min(max(10 * 0.2, 2000 / 5000), 2000 / 10) = 2, coarse end =
        /// 200, and balance 5 gives exp(0.5 * ln(100) + ln(2)) = 20.
        /// </summary>
        private void TweakPerformance()
        {
            // Blanking is twice the line spacing
            if (BlankingDistance != LineSpacing * 2)
            {
                BlankingDistance = LineSpacing * 2;
                SearchRadiusAutoChanged?.Invoke(this, EventArgs.Empty);
            }

            // Without a region the interval range cannot be computed, so only the blanking step
            // applies.
            if (SelectedRegion is null) return;

            // Calculate logarithmic interpolation
            var maxTile = Math.Max(SelectedRegion.UtmWidth, SelectedRegion.UtmHeight); // Edge step
            var range = maxTile / MinImageSize; // Range for x vars
            // Fine end of the range: a fifth of the line spacing, but no finer than MaxImageSize
            // cells on the longest edge and no coarser than the coarse end itself.
            var vlFactor = Math.Log(Math.Min(Math.Max(LineSpacing * LineToIntervalRatio, maxTile / MaxImageSize),
                range)); // Log min
            var slDifference = Math.Log(range) - vlFactor; // Log delta
            // Balance 0 gives the fine end and 10 gives the coarse end. The result is rounded and
            // then floored at MinCellSize.
            var newGridInterval = Math.Exp(PerformanceBalance / 10 * slDifference + vlFactor) // Exp interpolation 
                .RoundToHalfPrecision(2);
            newGridInterval = Math.Max(newGridInterval, MinCellSize);

            // Set new grid interval
            if (GridInterval != newGridInterval)
            {
                GridInterval = newGridInterval;
                GridIntervalAutoChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Recomputes the cell counts from the region and interval, then revalidates the grid
        /// interval text, because its validity depends on these counts.
        /// </summary>
        private void UpdateGridDimensions()
        {
            if (SelectedRegion is null) return;
            GridWidth = SelectedRegion.UtmWidth / GridInterval;
            GridHeight = SelectedRegion.UtmHeight / GridInterval;
            OnPropertyChanged(nameof(GridDimensions));
            // Revalidate GridIntervalInput to check the limits
            ValidateProperty(GridIntervalInput, nameof(GridIntervalInput));
        }

        /// <summary>
        /// Inverse of the mapping in TweakPerformance. It finds the balance that would produce the
        /// given interval, so the slider matches loaded args. With the example region, an interval
        /// of 20 gives 10 * (ln 20 - ln 2) / ln 100 = 5. When the fine and coarse ends coincide, it
        /// returns 0 instead of dividing by zero.
        /// </summary>
        private static double CalculatePerformanceBalance(GeoBounds region, double lineSpacing,
            double gridInterval)
        {
            if (region is null) return 0.5;

            var maxTile = Math.Max(region.UtmWidth, region.UtmHeight);
            var range = maxTile / MinImageSize;
            var vlFactor = Math.Log(Math.Min(Math.Max(lineSpacing * LineToIntervalRatio, maxTile / MaxImageSize), range));
            var slDifference = Math.Log(range) - vlFactor;

            return slDifference == 0 ? 0.0 : 10 * (Math.Log(gridInterval) - vlFactor) / slDifference;
        }

        /// <summary>
        /// Any change to the series list rebuilds all categories from scratch.
        /// </summary>
        private void SeriesList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            InitSeriesCatagories(_seriesList);
        }

        private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AnalysisSeries.IsSelected))
            {
                UpdateCategorySelection();
                // This one is tricky
                // We have to touch the SeriesCategories to revalidate the custom validation
                // It has to be done manually due to the side effects of calling UpdateCategorySelection, which changes
                //    the value of the SeriesCategories
                ValidateProperty(Categories, nameof(Categories));
            }
        }

        /// <summary>
        /// Rebuilds the category tree: it detaches handlers from the old children, sorts the series
        /// by SlotId, and buckets them. Derived series come first, then non-derived series by
        /// units, and only non-empty categories are added. A non-derived series whose units match
        /// none of the listed constants appears in no category.
        /// </summary>
        public void InitSeriesCatagories(IEnumerable<AnalysisSeries> seriesList)
        {
            if (seriesList is null) return;

            // Wipe out existing and stop tracking the property changed events
            foreach (var cat in Categories)
                foreach (var child in cat.Children)
                    child.PropertyChanged -= Series_PropertyChanged;
            Categories.Clear();

            // Sort by slot and track the property changed events
            var series = new ObservableCollection<AnalysisSeries>(seriesList.OrderBy(a => a.SlotId));
            // Removing the handler before adding it keeps one subscription per series, even when a
            // series survives from an earlier rebuild.
            foreach (var ser in series)
            {
                ser.PropertyChanged -= Series_PropertyChanged;
                ser.PropertyChanged += Series_PropertyChanged;
            }

            // Categorize the series into collections and populate the categories
            var derivedCategory = new SeriesCategoryVm("Derived Series",
                series.Where(s => s.IsDerived), true);

            var gradientsCategory = new SeriesCategoryVm("Gradients",
                series.Where(s => !s.IsDerived && s.Units == AnalysisSeries.GradientUnits), false);

            var fieldsCategory = new SeriesCategoryVm("Fields",
                series.Where(s => !s.IsDerived && s.Units == AnalysisSeries.FieldUnits), false);

            var anglesCategory = new SeriesCategoryVm("Positions",
                series.Where(s => !s.IsDerived && s.Units == AnalysisSeries.PositionUnits), false);

            var attitudeCategory = new SeriesCategoryVm("Attitude",
                series.Where(s => !s.IsDerived && s.Units == AnalysisSeries.AttitudeUnits), false);

            var metaDataCategory = new SeriesCategoryVm("Metadata",
                series.Where(s => !s.IsDerived && s.Units == AnalysisSeries.NoUnits), false);

            // Add categories if they have children
            if (derivedCategory.Children.Count > 0) Categories.Add(derivedCategory);
            if (gradientsCategory.Children.Count > 0) Categories.Add(gradientsCategory);
            if (fieldsCategory.Children.Count > 0) Categories.Add(fieldsCategory);
            if (anglesCategory.Children.Count > 0) Categories.Add(anglesCategory);
            if (attitudeCategory.Children.Count > 0) Categories.Add(attitudeCategory);
            if (metaDataCategory.Children.Count > 0) Categories.Add(metaDataCategory);

            // Expand the first category
            var firstCat = Categories.FirstOrDefault();
            // Opens only the first non-empty category, so the tree starts with one group open.
            if (firstCat != null) firstCat.IsExpanded = true;

            // Re-apply selection tracking
            UpdateCategorySelection();
        }

        /// <summary>
        /// Sets each category's tri-state check: false when no child is selected, true when all
        /// are, and null when some are. An empty category has a count of 0 and therefore shows
        /// false.
        /// </summary>
        public void UpdateCategorySelection()
        {
            foreach (var category in Categories)
            {
                var selectedCount = category.Children.Count(s => s.IsSelected);

                if (selectedCount == 0)
                    category.IsSelected = false;
                else if (selectedCount == category.Children.Count)
                    category.IsSelected = true;
                else
                    category.IsSelected = null;
            }
        }

        // Gradient Slot fields
        private string _mag1SlotString;

        private string _mag2SlotString;

        [ObservableProperty]
        private bool _isReplacement;

        private int? _mag2SlotId;
        private int? _mag1SlotId;

        [RelayCommand]
        public void ExpandCategories()
        {
            foreach (var category in Categories) category.IsExpanded = true;
        }

        [RelayCommand]
        public void CollapseCategories()
        {
            foreach (var category in Categories) category.IsExpanded = false;
        }

        /// <summary>
        /// Applies only to the CustomSeries image type, where at least one series across all
        /// categories must be selected.
        /// </summary>
        public static ValidationResult ValidateSelectedSeries(ObservableCollection<SeriesCategoryVm> value, ValidationContext context)
        {
            if (context.ObjectInstance is not SurfacePlotDialogViewModel vm
                || vm.SelectedGeoImageType != GeoImageTypes.CustomSeries)
                return ValidationResult.Success;

            if (!vm.Categories.Any(c => c.Children.Any(s => s.IsSelected)))
                return new ValidationResult("Select at least one series.");

            return ValidationResult.Success;
        }

        public int? Mag1SlotId
        {
            get => _mag1SlotId;
            set
            {
                // Only a non-null id rewrites the text, so clearing the id leaves the previous
                // slot text in place.
                if (SetProperty(ref _mag1SlotId, value) && value.HasValue)
                    Mag1SlotString = SlotId.ToString(value.Value);
            }
        }


        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateMagSlotStrings))]
        public string Mag1SlotString
        {
            get => _mag1SlotString;
            set
            {
                // Parses the text into Mag1SlotId through SlotId.FromString, then validates the
                // text on every call, even when it is unchanged.
                if (SetProperty(ref _mag1SlotString, value)) Mag1SlotId = SlotId.FromString(value);
                ValidateProperty(value, nameof(Mag1SlotString));
            }
        }

        public int? Mag2SlotId
        {
            get => _mag2SlotId;
            set
            {
                if (SetProperty(ref _mag2SlotId, value) && value.HasValue)
                    Mag2SlotString = SlotId.ToString(value.Value);
            }
        }

        [CustomValidation(typeof(SurfacePlotDialogViewModel), nameof(ValidateMagSlotStrings))]
        public string Mag2SlotString
        {
            get => _mag2SlotString;
            set
            {
                // Unlike Mag1SlotString, this SetProperty call validates as part of the set, and
                // the explicit ValidateProperty below then runs again.
                if (SetProperty(ref _mag2SlotString, value, true)) Mag2SlotId = SlotId.FromString(value);
                ValidateProperty(value, nameof(Mag2SlotString));
            }
        }

        /// <summary>
        /// Applies only to PartialGradient images. The slot text must not be null, and the two slot
        /// ids must differ; both ids are read from the owner, whichever slot is being validated.
        /// </summary>
        public static ValidationResult ValidateMagSlotStrings(string value, ValidationContext context)
        {
            if (context.ObjectInstance is not SurfacePlotDialogViewModel vm
                || vm.SelectedGeoImageType != GeoImageTypes.PartialGradient)
                return ValidationResult.Success;

            if (value == null) return new ValidationResult("Select a slot to calculate the gradient.");

            var from = vm.Mag1SlotId;
            var to = vm.Mag2SlotId;

            if (from == to)
                return new ValidationResult("Gradient cannot be calculated on the same slot.");

            return ValidationResult.Success;
        }

        /// <summary>
        /// Copies the settings shared by all image types from one args object into another and
        /// returns the target. A null SelectedRegion in the source keeps the target's region.
        /// Type-specific fields such as limits, illumination and gradient slots are left alone.
        /// </summary>
        public SurfacePlotArgs CopyCommonArgs(SurfacePlotArgs from, SurfacePlotArgs to)
        {
            to.ImageName = from.ImageName;
            if (from.SelectedRegion != null)
                to.SelectedRegion = from.SelectedRegion;

            to.LineSpacing = from.LineSpacing;
            to.GridInterval = from.GridInterval;
            to.SearchRadius = from.SearchRadius;
            to.ImageScale = from.ImageScale;
            to.LineHeadingBias = from.LineHeadingBias;
            to.TieHeadingBias = from.TieHeadingBias;
            to.IsHeadingBiasWanted = from.IsHeadingBiasWanted;
            to.IsBaseStationCorrectionWanted = from.IsBaseStationCorrectionWanted;
            to.IsMagLineLevellingWanted = from.IsMagLineLevellingWanted;
            to.CanLevelMags = from.CanLevelMags;
            to.ReadingFilter = from.ReadingFilter;
            to.SurveyLines = from.SurveyLines;
            to.SelectedLines = from.SelectedLines;
            to.LineBearing = from.LineBearing;
            to.HeadingTolerance = from.HeadingTolerance;
            to.Tension = from.Tension;

            return to;
        }

        /// <summary>
        /// Loads args into the dialog fields. The order matters: the image type is written without
        /// its change handler, tuning is suspended while fields are assigned, and the grid interval
        /// is clamped before the balance slider is derived from it.
        /// </summary>
        public void LoadFrom(SurfacePlotArgs args)
        {
            _selectedGeoImageType = args.ImageType;
            OnPropertyChanged(nameof(SelectedGeoImageType));

            // An empty slot array leaves both ids null, and a single entry sets only the first
            // slot.
            Mag1SlotId = args.GradientSlotIds.Length == 0 ? null : args.GradientSlotIds[0];
            Mag2SlotId = args.GradientSlotIds.Length <= 1 ? null : args.GradientSlotIds[1];

            AreFieldsInitialized = false;
            SelectedRegion = args.SelectedRegion;
            ReadingFilter = args.ReadingFilter;
            // With line selection disabled, the filter is forced to All whatever the args hold.
            if (!AllowSurveyLineSelection) ReadingFilter = ReadingFilter.All;
            BlankingDistance = args.SearchRadius;
            Tension = args.Tension;
            IsBaseStationCorrectionWanted = args.IsBaseStationCorrectionWanted;
            HeadingBiasViewModel.IsHeadingBiasWanted = args.IsHeadingBiasWanted;
            CanLevelMags = args.CanLevelMags;
            IsMagLineLevellingWanted = args.IsMagLineLevellingWanted;
            HeadingBiasViewModel.LineHeadingBias = args.LineHeadingBias;
            HeadingBiasViewModel.TieHeadingBias = args.TieHeadingBias;
            HeadingBiasViewModel.LineBearing = args.LineBearing;
            HeadingBiasViewModel.HeadingTolerance = args.HeadingTolerance;
            UpperLimit = args.UpperLimit;
            LowerLimit = args.LowerLimit;
            IsScaleConstrained = args.IsScaleConstrained;
            IsIlluminated = args.IsIlluminated;
            LightAngle = args.IlluminationAngle;
            LightIntensity = args.IlluminationIntensity;
            LineSpacing = args.LineSpacing;
            // Clamps the stored interval so neither edge exceeds MaxImageSize cells. For example,
            // a 20000 m wide region with a stored interval of 2 loads as 20000 / 5000 = 4.
            GridInterval = SelectedRegion is null
                ? args.GridInterval
                : Math.Max(Math.Max(args.GridInterval, SelectedRegion.UtmWidth / MaxImageSize),
                    SelectedRegion.UtmHeight / MaxImageSize);
            UpdateGridDimensions();

            // Sets the slider from the loaded interval. Since tuning is suspended, this does not
            // change GridInterval again.
            PerformanceBalance = CalculatePerformanceBalance(SelectedRegion, LineSpacing, GridInterval);

            ImageName = args.ImageName;
            IsLinearScale = args.IsPaletteLinear;
            SurveyLineVMs = new ObservableCollection<SurveyLineVM>(args.SurveyLines
                .Select(line => new SurveyLineVM(line)).ToList());
            // Uses the incoming args directly, because RecentArgs may not yet hold them under the
            // current type.
            SelectSurveyLineVms(args);

            foreach (var cat in Categories)
                foreach (var series in cat.Children)
                    series.IsSelected = args.SeriesIdList?.Contains(series.Id) ?? false;

            AreFieldsInitialized = true;
        }

        /// <summary>
        /// Writes the dialog fields into the given args and returns them. It does nothing while a
        /// load is in progress, so partially loaded fields are never saved.
        /// </summary>
        public SurfacePlotArgs SaveTo(SurfacePlotArgs args)
        {
            if (!AreFieldsInitialized) return args;

            // Gradient slots are stored only when both are set; otherwise the args keep their
            // previous slot ids.
            if (Mag1SlotId.HasValue && Mag2SlotId.HasValue)
                args.GradientSlotIds = new[] { Mag1SlotId.Value, Mag2SlotId.Value };
            args.ImageType = SelectedGeoImageType;
            args.GridInterval = GridInterval;
            args.SearchRadius = BlankingDistance;
            // Image scale is derived from the grid interval and the application's smoothing
            // factor, not edited directly.
            args.ImageScale = GridInterval / AppSettings.SurfacePlotSmoothingFactor;
            args.IsPaletteLinear = IsLinearScale;
            args.Tension = Tension;
            args.IsBaseStationCorrectionWanted = IsBaseStationCorrectionWanted;
            args.IsHeadingBiasWanted = HeadingBiasViewModel.IsHeadingBiasWanted;
            args.CanLevelMags = CanLevelMags;
            args.IsMagLineLevellingWanted = IsMagLineLevellingWanted.GetValueOrDefault();
            args.LineHeadingBias = HeadingBiasViewModel.LineHeadingBias;
            args.TieHeadingBias = HeadingBiasViewModel.TieHeadingBias;
            args.LineBearing = HeadingBiasViewModel.LineBearing;
            args.HeadingTolerance = HeadingBiasViewModel.HeadingTolerance;
            args.IsScaleConstrained = IsScaleConstrained.GetValueOrDefault();
            args.UpperLimit = UpperLimit;
            args.LowerLimit = LowerLimit;
            args.IsIlluminated = IsIlluminated.GetValueOrDefault();
            args.IlluminationAngle = LightAngle;
            args.IlluminationIntensity = LightIntensity;
            args.LineSpacing = LineSpacing;
            args.ImageName = ImageName;
            args.ReadingFilter = ReadingFilter;
            args.SurveyLines = SurveyLineVMs.Select(line => line.SurveyLineVO).ToList();

            if (AllowSurveyLineSelection)
            {
                if (ReadingFilter == ReadingFilter.LinesOnly)
                {
                    // With lines filtered but none ticked, all lines are treated as selected. With
                    // line selection disabled or another filter, SelectedLines keeps its previous
                    // value.
                    args.SelectedLines = !SurveyLineVMs.Any(line => line.IsSelected) ? 
                        SurveyLineVMs.Select(line => line.SurveyLineVO).ToList() : 
                        SurveyLineVMs.Where(line => line.IsSelected).Select(line => line.SurveyLineVO).ToList();
                }
            }

            // The series list is rebuilt in category order; a null list stays null and no ids are
            // stored.
            args.SeriesIdList?.Clear();
            foreach (var category in Categories)
                args.SeriesIdList?.AddRange(category.Children.Where(c => c.IsSelected).Select(c => c.Id));

            // The first selected series becomes the primary one, or -1 with no selection, and is
            // then resolved against SeriesList.
            args.SeriesId = args.SeriesIdList?.FirstOrDefault() ?? -1;
            args.Series = SeriesList?.FirstOrDefault(s => s.Id == args.SeriesId);

            return args;
        }

        /// <summary>
        /// Saves the current fields under the old type, copies the shared settings into the new
        /// type's args, and loads them. Shared values such as spacing and region carry over, while
        /// each type keeps its own limits and palette. RecentArgs must already hold an entry for
        /// newType.
        /// </summary>
        public SurfacePlotArgs SwitchImageType(GeoImageType oldType, GeoImageType newType, GeoBounds surveyBounds)
        {
            // Establish the new units
            PlotUnits = newType.Units;

            // Create the save args if needed
            GetOrCreateArgs(oldType);

            // Save the common fields to the old image type
            SaveTo(RecentArgs[oldType]);
            // Tags the saved args with their own type and palette choice, so a later load restores
            // them unchanged.
            RecentArgs[oldType].ImageType = oldType;
            RecentArgs[oldType].IsPaletteLinear = IsLinearScale;

            // Load the common fields from the save type
            var newArgs = RecentArgs[newType];
            CopyCommonArgs(RecentArgs[oldType], newArgs);

            // Load the image type args from the recent type
            LoadFrom(newArgs);

            // Save the new args back to the dictionary
            RecentArgs[newType] = newArgs;

            // Return the new args
            return newArgs;
        }

        /// <summary>
        /// Saves the current fields into the current type's args, creating them if missing, and
        /// returns those args.
        /// </summary>
        public SurfacePlotArgs GetArgs()
        {
            return SaveTo(CurrentArgs);
        }

        /// <summary>
        /// Returns every validation message across all properties, or an empty list when everything
        /// is valid.
        /// </summary>
        public IReadOnlyList<string> GetSubmitErrors()
        {
            var errors = new List<string>();

            // Run validation of all the properties
            Validate();
            if (HasErrors)
                errors.AddRange(GetErrors(null).Select(e => e.ErrorMessage));

            return errors;
        }

        /// <summary>
        /// Checks the stored numeric limits in a fixed order and returns the first problem, or
        /// null. For example, an upper limit of 5 with a lower limit of 10 reports the ordering
        /// problem before either sign check.
        /// </summary>
        public string GetLimitProblem()
        {
            if (UpperLimit <= LowerLimit) return "Upper limit must be greater than Lower Limit.";
            if (UpperLimit < 0) return "Upper limit must be a positive number.";
            return LowerLimit < 0 ? "Lower limit must be a positive number." : null;
        }

        // This function is the only sanctioned way to wipe out all the error states in the UI, and bring them into a
        //    valid state
        public void Validate()
        {
            // Since these can fail in ways that .NET doesn't recognize, we have to call all of them to validate that
            //    everything is valid before saving and returning
            ValidateAllProperties();
        }

        /// <summary>
        /// Shared body of the numeric input setters. It stores the text and validates it under the
        /// given property name. Only when that name has no errors and the text parses to a finite
        /// number does it pass the value to the callback, whose setter formats it back into the
        /// text. It returns whether the value was applied.
        /// </summary>
        private bool TryUpdateNumericPropertyFromInput(string inputValue,
            string inputPropertyName,
            ref string inputBackingField,
            Action<double> onValidParsedValue)
        {
            SetProperty(ref inputBackingField, inputValue, true, inputPropertyName);

            // Error-free text is still parsed again below, because the validator's result is not
            // passed back here.
            if (GetErrors(inputPropertyName).Any())
                return false;

            if (!double.TryParse(inputValue, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsedValue))
                return false;

            if (double.IsNaN(parsedValue) || double.IsInfinity(parsedValue))
                return false;

            onValidParsedValue(parsedValue);
            return true;
        }
    }
}
