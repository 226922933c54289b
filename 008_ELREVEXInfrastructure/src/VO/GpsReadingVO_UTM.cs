/*
 * GPS reading that carries UTM coordinates and fills the base latitude and longitude from them.
 * Zone is a signed value whose sign gives the hemisphere, and its setter keeps the absolute zone
 * and the north flag in step. SetLatLonFromUtm converts Easting and Northing back through
 * UtmConvert and sets NaN coordinates if the conversion fails.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure.VO;

public class GPSReadingVO_UTM : GPSReadingVO
{
    /// <summary>
    /// A positive value means north, and zero or a negative value means south. For example, -33
    /// gives _absZone 33 and _isNorth false.
    /// </summary>
    public int Zone {
        get
        {
            return _zone;
        }
        set
        {
            _zone = value;
            _isNorth = value > 0;
            _absZone = Math.Abs(value);
        }
    }

    /// <summary>
    /// This initial value is set directly, not through Zone, so _absZone stays 0 and _isNorth stays
    /// false until Zone is assigned.
    /// </summary>
    private int _zone = -1;
    protected int _absZone;
    protected bool _isNorth;
    public double Easting { get; set; } = double.NaN;
    public double Northing { get; set; } = double.NaN;
    protected bool _isUtmDirty = true;

    public void SetLatLonFromUtm()
    {
        try
        {
            var latitude = 0.0;
            var longitude = 0.0;
            var z = _absZone;
            // A negative easting is shifted by the false easting into the previous zone, and
            // Easting itself is overwritten.
            if (Easting < 0)
            {
                Easting += UtmConvert.FalseEasting;
                // This checks the zone number, so only zone 1 takes the wrap-to-60 branch.
                if (_absZone > 1)
                {
                    z = z - 1;
                }
                else
                {
                    z = 60;
                }
            }

            UtmConvert.Reverse(z, _isNorth, Easting, Northing, ref latitude, ref longitude);

            Latitude = latitude.WrapLatitude();
            Longitude = longitude.WrapLongitude();
            _isUtmDirty = false;
        }
        catch
        {
            // Any exception leaves NaN coordinates and still clears the dirty flag.
            Latitude = double.NaN;
            Longitude = double.NaN;
            _isUtmDirty = false;
        }
    }
}
