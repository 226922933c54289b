/*
 * Holds one location in two linked forms: latitude and longitude in two LatLonViewModel objects,
 * and a UTM zone, easting and northing that are also mirrored as validated input text. Changing
 * latitude or longitude recomputes UTM through UtmConvert.Forward. Changing any UTM field
 * recomputes latitude and longitude through UtmConvert.Reverse. The shared _isUpdating flag stops
 * each conversion from feeding back into the other. The generated observable properties and their
 * partial change hooks drive this flow, and switching LocationFormat recomputes the other form
 * from the one being left.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Views.Validation;
using ELREVEX.Views.Validation.ValidationAttributes;

namespace ELREVEX.Views.Location;

public partial class LocationVm : ObservableValidator, IValidationControl
{
    /// <summary>
    /// Re-entrancy guard: while it is set, UpdateUtm and UpdateLatLon return at once. Example:
    /// setting Latitude runs UpdateUtm, whose write to UtmZone fires OnUtmZoneChanged, and that
    /// hook's UpdateLatLon call stops here instead of converting back.
    /// </summary>
    private bool _isUpdating;

    [ObservableProperty]
    private string _label = string.Empty;
    
    [ObservableProperty] private int _utmZone ;
    [ObservableProperty] private double _easting;
    [ObservableProperty] private double _northing ;
    /// <summary>
    /// Text mirrors of the UTM numbers; they start as "0" like the numeric fields.
    /// </summary>
    private string _utmZoneInput = "0";
    private string _eastingInput = "0";
    private string _northingInput = "0";


    [ObservableProperty]
    private DMSEntry.AngleFormat _angleFormat = DMSEntry.AngleFormat.Deg;
    [ObservableProperty]
    private LocationFormat _locationFormat = ELREVEX.Views.Location.LocationFormat.LatLon;
    
    [CustomValidation(typeof(LocationVm), nameof(ValidateLatLonViewModel))]
    public LatLonViewModel LatitudeModel { get; set; } = new(90d);

    /// <summary>
    /// Longitude value
    /// </summary>
    [CustomValidation(typeof(LocationVm), nameof(ValidateLatLonViewModel))]
    public LatLonViewModel LongitudeModel { get; } = new(180d);
    
    // Computed Properties to keep Latitude/Longitude in sync
    public double Latitude
    {
        get => LatitudeModel.Value; 
        set
        {
            // This SetProperty overload writes through the callback and raises PropertyChanged
            // only when the value differs, so an unchanged value skips the UTM recomputation.
            if (SetProperty(LatitudeModel.Value, value, LatitudeModel, (m, v) => m.Value = v))
                UpdateUtm();
        }
    }

    public double Longitude
    {
        get => LongitudeModel.Value; 
        set
        {
            if (SetProperty(LongitudeModel.Value, value, LongitudeModel, (m, v) => m.Value = v))
                UpdateUtm();
        }
    }
    
    [UtmZoneValidation]
    public string UtmZoneInput
    {
        get => _utmZoneInput; 
        set {
            // Passing true runs UtmZoneValidation and records its errors; invalid text stays in
            // the input but never reaches UtmZone. Once UtmZone changes, its hook writes back
            // canonical text, so typing "07" ends as "7".
            if (!SetProperty(ref _utmZoneInput, value, true))
            {
                return;
            }

            if (GetErrors(nameof(UtmZoneInput)) is { } c && c.Any())
            {
                return;
            }

            if (int.TryParse(value, out var utmZone))
            {
                UtmZone = utmZone;
            }
        }
    }
    [EastingValidation]

    public string EastingInput
    {
        get => _eastingInput; 
        set
        {
            if (!SetProperty(ref _eastingInput, value, true))
            {
                return;
            }

            if (GetErrors(nameof(EastingInput)) is { } c && c.Any())
            {
                return;
            }

            // Parses with the current culture, matching the current-culture formatting that
            // OnEastingChanged writes back; 500000.123456789 comes back as 500000.12345679.
            if (double.TryParse(value, out var easting))
            {
                Easting = easting;
            }
        }
    }
    [NorthingValidation]

    public string NorthingInput
    {
        get => _northingInput; 
        set
        {
            if (!SetProperty(ref _northingInput, value, true))
            {
                return;
            }

            if (GetErrors(nameof(NorthingInput)) is { } c && c.Any())
            {
                return;
            }

            if (double.TryParse(value, out var northing))
            {
                Northing = northing;
            }
        }
    }

    /// <summary>
    /// CustomValidation requires this signature. The value argument is ignored and both models are
    /// validated, so both properties report the same error when either latitude or longitude is
    /// invalid.
    /// </summary>
    public static ValidationResult? ValidateLatLonViewModel(LatLonViewModel? value, ValidationContext context)
    {
        var vm = (LocationVm)context.ObjectInstance; // The actual view model instance

        var latModel = vm.LatitudeModel;
        latModel.Validate();
        var lonModel = vm.LongitudeModel;
        lonModel.Validate();

        if (latModel.HasErrors || lonModel.HasErrors)
        {
            return new ValidationResult("The latitude or longitude values are invalid.");
        }

        return ValidationResult.Success;
    }

    private void UpdateUtm()
    {
        if (_isUpdating)
        {
            return;
        }
        _isUpdating = true;

        try
        {
            var utmZone = UtmZone;
            var northing = Northing;
            var easting = Easting;
            // The current UTM values are passed in by reference and replaced with what Forward
            // returns. The three writes then refresh the input text through the change hooks, and
            // _isUpdating stops those hooks from converting back.
            UtmConvert.Forward(LatitudeModel.Value, LongitudeModel.Value, ref utmZone, ref easting, ref northing);
            UtmZone = utmZone;
            Easting = easting;
            Northing = northing;
        }
        finally
        {
            _isUpdating = false;
        }
    }

    protected void UpdateLatLon()
    {
        if (_isUpdating)
        {
            return;
        }
        var latitude = LatitudeModel.Value;
        var longitude = LongitudeModel.Value;

        // The hemisphere comes from the zone's sign: zone 33 counts as northern, zone -33 or 0 as
        // southern.
        var northern = UtmZone > 0;
        UtmConvert.Reverse(UtmZone, northern, Easting, Northing, ref latitude, ref longitude);
        // The flag guards only the writes. Writing the models' Value directly also bypasses the
        // Latitude and Longitude setters and their UpdateUtm call.
        _isUpdating = true;
        
        try
        {
            LatitudeModel.Value = latitude;
            LongitudeModel.Value = longitude;
        }
        finally
        {
            _isUpdating = false;
        }
    }

    public GeoPoint ToGeoPoint()
    {
        return new GeoPoint(LatitudeModel.Value, LongitudeModel.Value);
    }

    bool IValidationControl.HasErrors
    {
        // The setter discards assignments, so this reports only the validator's own error state.
        get => HasErrors;
        set { ; }
    }

    public void FromGeoPoint(GeoPoint geoPoint)
    {
        // Holding the flag while all three UTM parts are assigned stops each change hook from
        // converting a half-updated triple; the single UpdateLatLon call after the flag clears
        // does the conversion.
        _isUpdating = true;
        try
        {
            UtmZone = geoPoint.Zone;
            Easting = geoPoint.Easting;
            Northing = geoPoint.Northing;

        }
        finally
        {
            _isUpdating = false;
        }
        UpdateLatLon();
    }

    public string ToFormattedString(NamedFormat selectedFormat)
    {
        // Formats are matched by reference. DMS and DDM use the angle string helpers; anything
        // else, UTM included, gives decimal degrees with up to eight places in the current
        // culture, such as "47.5, 8.25".
        if(selectedFormat == DMSEntry.AngleFormat.Dms)
        {
            return $"{Latitude.ToDmsString()}, {Longitude.ToDmsString()}";

        }
        if (selectedFormat == DMSEntry.AngleFormat.Ddm)
        {
            return $"{Latitude.ToDdmString()}, {Longitude.ToDdmString()}";

        }
        return $"{Latitude:0.########}, {Longitude:0.########}";

    }

    public void Validate()
    {
        ValidateAllProperties();
    }

    partial void OnUtmZoneChanged(int value)
    {
        UtmZoneInput = value.ToString();
        UpdateLatLon();
    }

    partial void OnEastingChanged(double value)
    {
        EastingInput = value.ToString("0.########");
        UpdateLatLon();
    }

    partial void OnNorthingChanged(double value)
    {
        NorthingInput = value.ToString("0.########");
        UpdateLatLon();
    }

    partial void OnAngleFormatChanged(DMSEntry.AngleFormat value)
    {
        LatitudeModel.SetFormat(value);
        LongitudeModel.SetFormat(value);
    }

    partial void OnLocationFormatChanging(LocationFormat value)
    {
        // This runs before the field changes, so _locationFormat still holds the old format.
        // Leaving UTM recomputes latitude and longitude from the UTM fields; leaving
        // latitude/longitude recomputes UTM and reapplies the angle style.
        if (_locationFormat == ELREVEX.Views.Location.LocationFormat.Utm)
        {
            UpdateLatLon();
        }
        else
        {
            UpdateUtm();
            LatitudeModel.SetFormat(AngleFormat);
            LongitudeModel.SetFormat(AngleFormat);
        }
    }

    partial void OnLocationFormatChanged(LocationFormat value)
    {
        // Rewrites the input texts from the numbers. Going through each setter reruns validation,
        // which replaces errors left by earlier invalid text. If rounded text parses to a new
        // value, the resulting hook calls return early because of the flag.
        _isUpdating = true;
        try
        {
            UtmZoneInput = UtmZone.ToString();
            EastingInput = Easting.ToString("0.########");
            NorthingInput = Northing.ToString("0.########");
        }
        finally
        {
            _isUpdating = false;
        }
    }
}
