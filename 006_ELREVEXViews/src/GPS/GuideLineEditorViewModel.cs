using System;
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Location;
using ELREVEX.Views.Validation.ValidationAttributes;

namespace ELREVEX.Views.GPS;

/// <summary>
/// View-model for editing a guide line.
///
/// <para>The editor exposes a two-way coupling between two equivalent ways of describing a
/// course:</para>
/// <list type="bullet">
/// <item><description>a <b>position</b> view – a <see cref="LocationVm"/> start point and a
/// <see cref="LocationVm"/> end point; and</description></item>
/// <item><description>a <b>bearing / length</b> view – an azimuth (0–360°) and a length in
/// meters.</description></item>
/// </list>
/// <para>Editing either view updates the other in real time. The bearing / length view is itself
/// coupled: editing bearing keeps the start fixed and recomputes the end, while editing length
/// keeps the start fixed and moves the end along the same bearing.</para>
/// </summary>
public partial class GuideLineEditorViewModel : ObservableValidator
{
    #region Fields

    private readonly IMapMeasurement _measurement;
    private readonly IProjectionContext _projectionContext;

    /// <summary>
    /// Reentrancy guard. Each direction of the coupling writes to the other side, so the guard
    /// stops the point-to-bearing and bearing-to-point updates from calling each other forever.
    /// </summary>
    private bool _isUpdating;

    [ObservableProperty]
    private double _bearing;

    [ObservableProperty]
    private double _length;

    private LocationVm _startLocation;
    private LocationVm _endLocation;

    #endregion Fields

    #region Properties

    /// <summary>
    /// The projection used for all coordinate and measurement work. Tracks the projection
    /// currently selected in the application so the start &amp; end position fields — and the
    /// azimuth / length they display — match the grid drawn on the map.
    /// </summary>
    private IProjection Projection => _projectionContext.Projection;
    #endregion Properties

    #region Bindable edit state

    /// <summary>
    /// The label for the azimuth field: grid (<b>UTM</b>) azimuth when the current projection is
    /// grid north, otherwise <b>True</b> azimuth.
    /// </summary>
    public string AzimuthLabel => _measurement.IsGridNorth(Projection) ? "UTM Azimuth" : "True Azimuth";

    /// <summary>
    /// The guide line being edited. Assigning a new one loads its name, start and end into the
    /// editor.
    /// </summary>
    private GuideLineVO _guideLine = new GuideLineVO();

    /// <summary>
    /// The guide-line name entered in the dialog; written to <see cref="GuideLine"/> by
    /// <see cref="ApplyToGuideLine()"/>.
    /// </summary>
    private string _guideLineName = string.Empty;

    /// <summary>
    /// The selected named location format.
    /// </summary>
    private NamedFormat _selectedFormat = LocationFormat.Utm;


    /// <summary>
    /// The bearing as entered by the user, validated according to its input type (see
    /// <see cref="ValidationAttributes.BearingInputValidation"/>). On a parseable entry the value is
    /// written straight to <see cref="Bearing"/> — replacing whatever had been stored — which in turn
    /// moves the end point (<see cref="UpdatePositionFromBearingAndLength()"/>), so the location
    /// fields and the projected line on the map follow.
    /// </summary>
    private string _bearingInput = "0";

    /// <summary>
    /// The line length as entered by the user, validated according to its input type (see
    /// <see cref="ValidationAttributes.LineLengthInputValidation"/>). On a parseable entry the value is
    /// written straight to <see cref="Length"/> — replacing whatever had been stored — which in turn
    /// moves the end point (<see cref="UpdatePositionFromBearingAndLength()"/>), so the location
    /// fields and the projected line on the map follow.
    /// </summary>
    private string _lengthInput = "0";

    public GuideLineVO GuideLine
    {
        get => _guideLine;
        set
        {
            // The guide line is only loaded when the reference actually changes and is not null.
            // Assigning the same object again does not reload the fields.
            if ( SetProperty(ref _guideLine, value) && value != null )
                InitializeFromGuideLine(value);
        }
    }

    public string GuideLineName
    {
        get => _guideLineName;
        set => SetProperty(ref _guideLineName, value);
    }

    public NamedFormat SelectedFormat
    {
        get => _selectedFormat;
        set => SetProperty(ref _selectedFormat, value);
    }

    /// <summary>
    /// The bearing exactly as it is entered in the dialog. A setter cannot represent an empty or
    /// partially-typed value (it would have to coerce it), so the value is kept here as a string —
    /// which its validation attribute can then reject — while the numeric <see cref="Bearing"/> is
    /// updated whenever this parses cleanly.
    /// </summary>
    [BearingInputValidation]
    public string BearingInput
    {
        get => _bearingInput;
        set
        {
            // Validate this exact string as soon as it is typed (hence real-time) so the field
            // shows its error while empty or malformed.
            if ( !SetProperty(ref _bearingInput, value, validate: true) )
                return;

            // Mirror a cleanly parseable number onto the numeric Bearing. A bad number is simply
            // not applied — the field's error shows the reason instead.
            if ( double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var bearing)
                 && !double.IsNaN(bearing)
                 && !double.IsInfinity(bearing) )
            {
                // Assigning Bearing raises OnBearingChanged, which leaves the typed text alone
                // when it already parses to the same number.
                Bearing = bearing;
            }
        }
    }

    /// <summary>
    /// The line length exactly as it is entered in the dialog. A setter cannot represent an empty
    /// or partially-typed value (it would have to coerce it), so the value is kept here as a string
    /// — which its validation attribute can then reject — while the numeric <see cref="Length"/> is
    /// updated whenever this parses cleanly.
    /// </summary>
    [LineLengthInputValidation]
    public string LengthInput
    {
        get => _lengthInput;
        set
        {
            // Validate this exact string as soon as it is typed (hence real-time) so the field
            // shows its error while empty or malformed.
            if ( !SetProperty(ref _lengthInput, value, validate: true) )
                return;

            // Mirror a cleanly parseable number onto the numeric Length. A bad number is simply
            // not applied — the field's error shows the reason instead.
            if ( double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var length)
                 && !double.IsNaN(length)
                 && !double.IsInfinity(length) )
            {
                // As with bearing, assigning Length leaves the typed text alone when it already
                // parses to the same number, and moves the end point.
                Length = length;
            }
        }
    }
    #endregion Bindable edit state

    #region Location editor view-models

    /// <summary>
    /// The start of the line. Settable so a caller can point the editor at an externally-owned
    /// location; the bearing and length are recomputed whenever it changes.
    /// </summary>
    public LocationVm StartLocation
    {
        get => _startLocation;
        set
        {
            // A same-reference assignment returns early, so an existing subscription is never
            // doubled.
            if ( ReferenceEquals(_startLocation, value) )
                return;

            // The handler is moved from the old location to the new one, so edits on a replaced
            // location no longer drive the bearing and length.
            UnsubscribeFromLocation(_startLocation);
            SetProperty(ref _startLocation, value);
            SubscribeToLocation(_startLocation);
            UpdateBearingAndLengthFromPosition();
        }
    }

    /// <summary>
    /// The end of the line. See <see cref="StartLocation"/>.
    /// </summary>
    public LocationVm EndLocation
    {
        get => _endLocation;
        set
        {
            if ( ReferenceEquals(_endLocation, value) )
                return;

            UnsubscribeFromLocation(_endLocation);
            SetProperty(ref _endLocation, value);
            SubscribeToLocation(_endLocation);
            UpdateBearingAndLengthFromPosition();
        }
    }



    #endregion Location editor view-models

    #region Construction

    /// <summary>
    /// Creates a view-model with its own start and end <see cref="LocationVm"/> instances, which a
    /// caller may replace through <see cref="StartLocation"/> and <see cref="EndLocation"/>.
    /// </summary>
    public GuideLineEditorViewModel ( IMapMeasurement measurement, IProjectionContext projectionContext )
    {
        _measurement = measurement ?? throw new ArgumentNullException(nameof(measurement));
        _projectionContext = projectionContext ?? throw new ArgumentNullException(nameof(projectionContext));

        // Default locations, replaced when a caller assigns StartLocation / EndLocation.
        _startLocation = new LocationVm() { Label = "Start" };
        _endLocation = new LocationVm() { Label = "End" };

        SubscribeToLocation(_startLocation);
        SubscribeToLocation(_endLocation);

        // The bearing and length are seeded from the two default locations, so the fields start
        // consistent with the points.
        UpdateBearingAndLengthFromPosition();
    }

    #endregion Construction



    #region Validation and apply

    /// <summary>
    /// Re-runs the validation attributes of every property — the guide-line name and the
    /// bearing/length fields — and then of both position sections, so the latitude / longitude /
    /// UTM zone checks flag the section they belong to.
    /// </summary>
    public void Validate()
    {
        // Validate this whole object (the name and the bearing/length fields).
        ValidateAllProperties();

        // …and both embedded position editors, each flagging its own section's errors for that
        // section to display.
        StartLocation.Validate();
        EndLocation.Validate();
    }

    /// <summary>
    /// Applies the edited values to <see cref="GuideLine"/>: its name, start and end. Bearing and
    /// length are deliberately not copied — the end point already encodes them. The numeric values
    /// held here come straight from the embedded <see cref="LocationVm"/>s, which are kept in step
    /// with the bearing / length view by <see cref="UpdateBearingAndLengthFromPosition()"/> and
    /// <see cref="UpdatePositionFromBearingAndLength()"/> and so are current by the time OK is
    /// pressed.
    /// </summary>
    public void ApplyToGuideLine()
    {
        GuideLine.LineName = GuideLineName;
        GuideLine.Start = StartLocation.ToGeoPoint();
        GuideLine.End = EndLocation.ToGeoPoint();
    }

    #endregion Validation and apply

    #region Coupling bearing & length to position

    /// <summary>
    /// Mirrors a <see cref="GuideLineVO"/> into this view-model: its name, and its start &amp; end
    /// points with their UTM coordinates, zone and latitude / longitude. As a side effect,
    /// recomputes the bearing and length so the azimuth / length fields reflect the line just
    /// loaded.
    /// </summary>
    private void InitializeFromGuideLine ( GuideLineVO guideLine )
    {
        // The guard is held while ten location fields are written, so the points are not
        // re-measured on every single property change. One recompute runs once the guard is
        // released.
        _isUpdating = true;

        GuideLineName = guideLine.LineName;

        StartLocation.Easting = guideLine.Start.Easting;
        StartLocation.Northing = guideLine.Start.Northing;
        StartLocation.UtmZone = guideLine.Start.Zone;
        StartLocation.Latitude = guideLine.Start.Latitude;
        StartLocation.Longitude = guideLine.Start.Longitude;

        EndLocation.Easting = guideLine.End.Easting;
        EndLocation.Northing = guideLine.End.Northing;
        EndLocation.UtmZone = guideLine.End.Zone;
        EndLocation.Latitude = guideLine.End.Latitude;
        EndLocation.Longitude = guideLine.End.Longitude;

        _isUpdating = false;

        // Recompute the bearing / length from the points just loaded.
        UpdateBearingAndLengthFromPosition();
    }

    private void SubscribeToLocation ( LocationVm location )
    {
        location.PropertyChanged += Location_PropertyChanged;
    }

    private void UnsubscribeFromLocation ( LocationVm location )
    {
        location.PropertyChanged -= Location_PropertyChanged;
    }

    private void Location_PropertyChanged ( object sender, PropertyChangedEventArgs e )
    {
        // Any property change on either location triggers this, including the label or validation
        // state, not only coordinates.
        if ( !_isUpdating )
            UpdateBearingAndLengthFromPosition();
    }

    /// <summary>
    /// Recomputes <see cref="Bearing"/> and <see cref="Length"/> from the current start &amp;
    /// end coordinates using the active projection's geometry (see <see cref="IMapMeasurement"/>).
    /// </summary>
    private void UpdateBearingAndLengthFromPosition()
    {
        if ( _isUpdating )
            return;

        _isUpdating = true;

        var start = StartLocation.ToGeoPoint();
        var end = EndLocation.ToGeoPoint();

        var bearing = _measurement.Bearing(Projection, start, end);
        // A NaN bearing, for example when start and end coincide, is shown as 0 rather than NaN.
        Bearing = double.IsNaN(bearing) ? 0d : bearing;
        // These assignments raise OnBearingChanged and OnLengthChanged. The guard set above makes
        // the position update return early, so the end point is not rewritten from the rounded
        // values.
        Length = _measurement.Distance(Projection, start, end);

        _isUpdating = false;
    }

    /// <summary>
    /// Recomputes the end coordinates from the current bearing &amp; length, measured from the
    /// start point, using the active projection's geometry.
    ///
    /// <para>UTM offsets north/east by the bearing and length; the other systems resolve the
    /// new position with the geodesic calculator.</para>
    /// </summary>
    private void UpdatePositionFromBearingAndLength()
    {
        if ( _isUpdating )
            return;

        _isUpdating = true;

        var point =
            _measurement.PointAtDistance(Projection, StartLocation.ToGeoPoint(), Bearing, Length);

        // The end point also drives the rendered line via the bindings.
        EndLocation.Latitude = point.Latitude;
        EndLocation.Longitude = point.Longitude;

        _isUpdating = false;
    }

    partial void OnBearingChanged ( double value )
    {
        // The input strings are rewritten with two decimals, for example 45.678 becomes
        // "45.68", unless the bearing text already parses to this value. Validation then runs on
        // that text.
        if ( !double.TryParse(BearingInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed) || typed != value )
            BearingInput = Bearing.ToString("F2");
        UpdatePositionFromBearingAndLength();
    }

    partial void OnLengthChanged ( double value )
    {
        if ( !double.TryParse(LengthInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed) || typed != value )
            LengthInput = Length.ToString("F2");
        UpdatePositionFromBearingAndLength();
    }

    #endregion Coupling bearing & length to position
}
