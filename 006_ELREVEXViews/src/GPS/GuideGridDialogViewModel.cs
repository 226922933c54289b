/*
 * Holds the input state of a dialog that lays out a rectangular guide grid from an origin, a
 * width, a height, a bearing, and line and tie spacing or counts, and it works out the far corner.
 * Text input properties parse into numeric observable properties. The numeric change hooks write
 * formatted text back and derive counts from spacing or spacing from counts. The _isSyncing flag
 * stops these two directions from feeding back into each other. UpdateFromView pulls geometry from
 * the drawn grid and moves the end point once. SetGridEnd places End through GridPoint and raises
 * GeometryChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Views.Location;
using ELREVEX.Views.Validation;
using ELREVEX.Views.Validation.ValidationAttributes;


namespace ELREVEX.Views.GPS
{
    public partial class GuideGridDialogViewModel : ObservableValidator, IValidationControl
    {
        // Raised whenever the grid geometry changes, so the host window
        // can redraw its preview.
        public event System.Action GeometryChanged;

        // Maps a local grid coordinate (u = across-grid, v = up-/down-grid)
        // to an absolute UTM point. The rotation basis is the grid bearing
        // derived from the displayed bearing for the current projection.
        private GeoPoint GridPoint(GeoPoint origin, double u, double v, double bearing)
        {
            // The bearing is first turned into a grid bearing for the current projection, so the
            // rotation follows grid axes rather than the displayed reference.
            double gridDeg = _measurement.DisplayToGridBearing(
                _projectionContext.Projection, origin, bearing);
            double theta = gridDeg * Math.PI / 180.0;
            // With theta 0 the two offsets are u and -v. With theta 90 degrees they become -v and
            // -u.
            return origin.OffsetUtm(
                u * Math.Cos(theta) - v * Math.Sin(theta),
                -u * Math.Sin(theta) - v * Math.Cos(theta));
        }

        /// <summary>
        /// While this is true, the spacing and count hooks only refresh their text, and SetGridEnd
        /// does nothing.
        /// </summary>
        private bool _isSyncing;
        /// <summary>
        /// This is the highest count the validators accept. CountFor clamps to one above it.
        /// </summary>
        public const int MaxCount = 10000;
        /// <summary>
        /// Changes smaller than this in metres, or smaller than the bearing tolerance in degrees,
        /// are treated as no change, so rounding noise from the view does not trigger
        /// recomputation.
        /// </summary>
        private const double MeterTolerance = 0.001;
        private const double BearingTolerance = 0.0001;

        private readonly IMapMeasurement _measurement;
        private readonly IProjectionContext _projectionContext;

        public string AzimuthLabel =>
            IsGridNorth
            ? "UTM Azimuth"
            : "True Azimuth";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(AzimuthLabel))]
        private bool _isGridNorth;

        public GuideGridDialogViewModel(
            IMapMeasurement measurement,
            IProjectionContext projectionContext)
        {
            _measurement = measurement
                ?? throw new System.ArgumentNullException(nameof(measurement));

            _projectionContext = projectionContext
                ?? throw new System.ArgumentNullException(nameof(projectionContext));

            // This is read once at construction. The label does not follow later projection
            // changes made elsewhere.
            IsGridNorth = _measurement.IsGridNorth(_projectionContext.Projection);

            // Both locations must be non-null before SetGridEnd will place an end point.
            StartLocation = new LocationVm()
            {
                Label = "Origin"
            };
            EndLocation = new LocationVm();
        }

        public ICommand CreateCommand = new CompositeCommand();

        [ObservableProperty]
        private string _gridName = "Guide Grid";

        [ObservableProperty]
        private double _bearing;

        [ObservableProperty]
        private double _lineSpacing;

        [ObservableProperty]
        private double _tieSpacing;

        [ObservableProperty]
        private int _lineCount;

        [ObservableProperty]
        private int _tieCount;

        [ObservableProperty]
        private double _gridWidth = 50.0;

        [ObservableProperty]
        private double _gridHeight;

        [ObservableProperty]
        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateLocationViewModel))]
        private LocationVm _startLocation;

        [ObservableProperty]
        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateLocationViewModel))]
        private LocationVm _endLocation;

        /// <summary>
        /// The text is stored and validated even when it does not parse. Only a successful parse
        /// reaches Bearing.
        /// </summary>
        [BearingInputValidation]
        public string BearingInput
        {
            get => _bearingInput;
            set
            {
                if (SetProperty(ref _bearingInput, value, true) && double.TryParse(value, out double parsedBearing))
                {
                    // The tolerance check stops near-equal text from rewriting Bearing. For
                    // example, typing 45.00001 while Bearing is 45 leaves Bearing unchanged.
                    if (Math.Abs(parsedBearing - Bearing) >= BearingTolerance)
                    {
                        Bearing = parsedBearing;
                    }
                }
            }
        }

        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateLineSpacingInput))]
        public string LineSpacingInput
        {
            get => _lineSpacingInput;
            set
            {
                // A negative number still parses and is assigned. OnLineSpacingChanged only
                // recounts for positive values.
                if (SetProperty(ref _lineSpacingInput, value, true) && double.TryParse(value, out double parsedSpacing))
                {
                    LineSpacing = parsedSpacing;
                }
            }
        }

        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateTieSpacingInput))]
        public string TieSpacingInput
        {
            get => _tieSpacingInput;
            set
            {
                if (SetProperty(ref _tieSpacingInput, value, true) && double.TryParse(value, out double parsedSpacing))
                {
                    TieSpacing = parsedSpacing;
                }
            }
        }

        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateLineCountInput))]
        public string LineCountInput
        {
            get => _lineCountInput;
            set
            {
                if (SetProperty(ref _lineCountInput, value, true) && int.TryParse(value, out int parsedCount))
                {
                    LineCount = parsedCount;
                }
            }
        }

        [CustomValidation(typeof(GuideGridDialogViewModel), nameof(ValidateTieCountInput))]
        public string TieCountInput
        {
            get => _tieCountInput;
            set
            {
                if (SetProperty(ref _tieCountInput, value, true) && int.TryParse(value, out int parsedCount))
                {
                    TieCount = parsedCount;
                }
            }
        }

        /// <summary>
        /// The text fields start as "0" to match the numeric defaults of zero.
        /// </summary>
        private string _bearingInput = "0";
        private string _lineSpacingInput = "0";
        private string _tieSpacingInput = "0";
        private string _lineCountInput = "0";
        private string _tieCountInput = "0";

        /// <summary>
        /// Only UpdateFromView reads this flag. When it is true, a resized grid keeps its spacing
        /// and changes its counts. When it is false, the grid keeps its counts and changes its
        /// spacing.
        /// </summary>
        [ObservableProperty]
        private bool _keepSpacing = true;

        [ObservableProperty]
        private GeoPoint _pivot;

        public ICommand ClosedCommand { get; set; }

        /// <summary>
        /// Start is not stored anywhere. Each get builds a GeoPoint from StartLocation, and each
        /// set writes into it.
        /// </summary>
        public GeoPoint Start
        {
            get => StartLocation.ToGeoPoint();
            set => StartLocation.FromGeoPoint(value);
        }

        public GeoPoint End
        {
            get => EndLocation.ToGeoPoint();
            set => EndLocation.FromGeoPoint(value);
        }

        private void RunKeepingSize(System.Action adjust)
        {
            // The previous flag value is restored rather than cleared, so a call made inside
            // UpdateFromView leaves the flag on.
            bool prev = _isSyncing;
            _isSyncing = true;
            try { adjust(); }
            finally { _isSyncing = prev; }
            // GeometryChanged is raised here even though the end point is not recomputed.
            GeometryChanged?.Invoke();
        }

        partial void OnBearingChanged(double value)
        {
            SetInputText(ref _bearingInput, value, "0.0###", nameof(BearingInput));
            // SetGridEnd returns early while syncing, so inside UpdateFromView the end point is
            // placed only once, at the end.
            SetGridEnd();
        }

        private void SetInputText(
            ref string field,
            double value,
            string format,
            string propertyName)
        {
            string text = value.ToString(format);

            if (field == text)
            {
                return;
            }

            // Text that already parses to the same number is kept. For example, a user's "1.50" is
            // not replaced by "1.5".
            if (double.TryParse(field, out double currentValue) &&
                double.TryParse(text, out double newValue) &&
                currentValue == newValue)
            {
                return;
            }

            // The backing field is written directly so the property setter does not parse the text
            // and assign the number again. Notification and validation are then raised by hand.
            field = text;
            OnPropertyChanged(propertyName);
            ValidateProperty(field, propertyName);
        }

        partial void OnLineSpacingChanged(double value)
        {
            SetInputText(ref _lineSpacingInput, value, "0.###", nameof(LineSpacingInput));
            if (_isSyncing) return;
            // Example: with GridWidth 50 and a spacing of 10, the line count becomes 6.
            // RunKeepingSize stops the count hook from re-deriving the spacing.
            if (value > 0) RunKeepingSize(() => LineCount = CountFor(GridWidth, value));
        }

        partial void OnTieSpacingChanged(double value)
        {
            SetInputText(ref _tieSpacingInput, value, "0.###", nameof(TieSpacingInput));
            if (_isSyncing) return;
            if (value > 0) RunKeepingSize(() => TieCount = CountFor(GridHeight, value));
        }

        partial void OnLineCountChanged(int value)
        {
            // Even a programmatic count change flows through LineCountInput
            // so the field always shows the actual number of lines,
            // independent of whether the change originated from view
            // sync or keep-spacing recompute. Without this, LineCount and
            // its input could diverge, leaving the textbox displaying a
            // stale number that doesn't match the model.
            LineCountInput = value.ToString();
            if (_isSyncing) return;
            // Example: with GridWidth 50 and 6 lines, the spacing becomes 50 / 5 = 10. Counts of 0
            // or 1 leave the spacing unchanged.
            if (value > 1) RunKeepingSize(() => LineSpacing = GridWidth / (value - 1));
        }

        partial void OnTieCountChanged(int value)
        {
            TieCountInput = value.ToString();
            if (_isSyncing) return;
            if (value > 1) RunKeepingSize(() => TieSpacing = GridHeight / (value - 1));
        }

        partial void OnStartLocationChanged(LocationVm value)
        {
            // A null location is ignored. SetGridEnd also checks for null itself.
            if (value is not null) SetGridEnd();
        }

        /// <summary>
        /// The count includes the lines on both edges, so it is floor(length / spacing) + 1. The
        /// tiny epsilon keeps 0.3 / 0.1, which evaluates to 2.9999999999999996, counted as 3 and
        /// not 2. A spacing of zero or less, or a NaN or infinite length, gives 1.
        /// </summary>
        public static int CountFor(double length, double spacing) =>
            spacing > 0 && double.IsFinite(length)
                ? (int)Math.Clamp((Math.Floor((length / spacing) + 1.0E-9) + 1.0), 1, MaxCount + 1)
                : 1;

        private static bool Near(double a, double b, double tolerance) =>
            Math.Abs(a - b) <= tolerance;

        private static bool NearBearing(double a, double b)
        {
            // The wraparound counts 359.99995 and 0 as equal: the difference is 359.99995, and 360
            // minus that is 0.00005.
            double delta = Math.Abs(a - b) % 360.0;
            return Math.Min(delta, 360.0 - delta) <= BearingTolerance;
        }

        /// <summary>
        /// Points in different zones never match. Within a zone, easting and northing must each
        /// agree to within a millimetre.
        /// </summary>
        private static bool SameLocation(GeoPoint a, GeoPoint b) =>
            a.AbsZone == b.AbsZone &&
            Near(a.Easting, b.Easting, MeterTolerance) &&
            Near(a.TrueNorthing, b.TrueNorthing, MeterTolerance);

        // Synchronizes this ViewModel's properties from view values
        public void UpdateFromView(
            double widthMeters,
            double heightMeters,
            double bearing,
            GeoPoint start)
        {
            bool geometryChanged = false;

            bool prevSync = _isSyncing;
            // The flag is held for the whole block, so each assignment below only refreshes its
            // text and does not recompute counts or the end point.
            _isSyncing = true;

            try
            {
                if (!Near(GridWidth, widthMeters, MeterTolerance))
                {
                    GridWidth = widthMeters;
                    geometryChanged = true;
                }
                if (!Near(GridHeight, heightMeters, MeterTolerance))
                {
                    GridHeight = heightMeters;
                    geometryChanged = true;
                }
                if (!NearBearing(Bearing, bearing))
                {
                    Bearing = bearing;
                    geometryChanged = true;
                }
                if (!SameLocation(Start, start))
                {
                    Start = start;
                    geometryChanged = true;
                }

                if (!geometryChanged)
                {
                    // When nothing moved, the finally block still restores the flag, and the end
                    // point is left as it was.
                    return;
                }

                if (KeepSpacing)
                {
                    // Example: a width that grows from 50 to 75 with a spacing of 10 goes from 6
                    // lines to 8.
                    LineCount = CountFor(GridWidth, LineSpacing);
                    TieCount = CountFor(GridHeight, TieSpacing);
                }
                else
                {
                    // Example: 6 lines over a new width of 75 gives a spacing of 15.
                    if (LineCount > 1) LineSpacing = GridWidth / (LineCount - 1);
                    if (TieCount > 1) TieSpacing = GridHeight / (TieCount - 1);
                }
            }
            finally
            {
                _isSyncing = prevSync;
            }

            if (geometryChanged)
            {
                // This runs after the flag is restored. If the caller was already syncing,
                // SetGridEnd still returns early.
                SetGridEnd();
            }
        }

        private void SetGridEnd()
        {
            if (_isSyncing || StartLocation is null || EndLocation is null) return;
            // The end is the corner diagonally opposite the start: u is the full width and v is
            // the full height, rotated by the bearing.
            End = GridPoint(Start, GridWidth, GridHeight, Bearing);
            GeometryChanged?.Invoke();
        }

        /// <summary>
        /// This methods updates the LineCount and TieCount based on user input.
        /// </summary>
        public void UpdateCounts()
        {
            // The size comes from the plain easting and northing differences between Start and
            // End, with no rotation by the bearing.
            GridWidth = Math.Abs(Start.Easting - End.Easting);
            GridHeight = Math.Abs(Start.TrueNorthing - End.TrueNorthing);

            // This rounds, where CountFor floors, and gives 0 instead of 1 when the spacing is not
            // positive. Example: a width of 47 with a spacing of 10 gives 6 lines. If that changes
            // the count, the count hook then sets the spacing to 47 / 5 = 9.4.
            LineCount = LineSpacing > 0 ? (int)Math.Round(GridWidth / LineSpacing) + 1 : 0;
            TieCount = TieSpacing > 0 ? (int)Math.Round(GridHeight / TieSpacing) + 1 : 0;
        }

        public void Validate()
        {
            // The attribute validators include ValidateLocationViewModel, so both locations are
            // validated there and again just below.
            ValidateAllProperties();
            StartLocation.Validate();
            EndLocation.Validate();
        }

        public static ValidationResult ValidateBearingInput(
            string value,
            ValidationContext context)
        {
            if (!double.TryParse(value, out double parsedValue))
            {
                return new ValidationResult("The bearing must be a valid number.");
            }

            // The bounds are inclusive, so -360 and 360 both pass.
            if (parsedValue < -360.0 || parsedValue > 360.0)
            {
                return new ValidationResult(
                    "The bearing must be between -360 and 360 degrees.");
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateLineSpacingInput(
            string value,
            ValidationContext context)
        {
            if (!double.TryParse(value, out double parsedValue))
            {
                return new ValidationResult("The line spacing must be a valid number.");
            }

            // Zero spacing is accepted here. The count logic treats it as having no spacing.
            if (parsedValue < 0.0)
            {
                return new ValidationResult("The line spacing cannot be negative.");
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateTieSpacingInput(
            string value,
            ValidationContext context)
        {
            if (!double.TryParse(value, out double parsedValue))
            {
                return new ValidationResult("The tie spacing must be a valid number.");
            }

            if (parsedValue < 0.0)
            {
                return new ValidationResult("The tie spacing cannot be negative.");
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateLineCountInput(
            string value,
            ValidationContext context)
        {
            if (!int.TryParse(value, out int parsedValue))
            {
                return new ValidationResult("The line count must be a valid integer.");
            }

            // The accepted counts run from 0 to MaxCount inclusive.
            if (parsedValue > MaxCount)
            {
                return new ValidationResult($"The line count cannot be greater than {MaxCount}.");
            }

            if (parsedValue < 0)
            {
                return new ValidationResult("The line count cannot be negative.");
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateTieCountInput(
            string value,
            ValidationContext context)
        {
            if (!int.TryParse(value, out int parsedValue))
            {
                return new ValidationResult("The tie count must be a valid integer.");
            }

            if (parsedValue > MaxCount)
            {
                return new ValidationResult($"The tie count cannot be greater than {MaxCount}.");
            }

            if (parsedValue < 0)
            {
                return new ValidationResult("The tie count cannot be negative.");
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateLocationViewModel(
            LocationVm value,
            ValidationContext context)
        {
            value.Validate();

            // Any error inside the location model produces this single message.
            return value.HasErrors
                ? new ValidationResult("The Start Location values values are invalid.")
                : ValidationResult.Success;
        }

        bool IValidationControl.HasErrors
        {
            // This explicit interface member combines this model's own errors with those of both
            // locations. Its setter ignores any assignment.
            get => base.HasErrors ||
                   StartLocation.HasErrors ||
                   EndLocation.HasErrors;

            set { }
        }
    }
}
