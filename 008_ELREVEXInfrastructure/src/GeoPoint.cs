using System;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    ///     Represents a geographic location on the Earth.
    /// </summary>
    /// <remarks>
    ///     Includes latitude and longitude, along with UTM coordinates.
    ///     UTM coordinates are actually specific to a UTM Zone, which is expressed in the UTM-Zone property.
    ///     Evaluating the UTM-Easting or similar property on a newly constructed instance of this object
    ///     will cause this GeoPoint to calculate it's UTM coordinates based on the Latitude/Longitude.
    ///     To set a specific UTM-Zone at the time of the calculation, set the UTM_Zone property.
    ///     Additionally, this object can calculate the distance to another GeoPoint - even if the targeted point
    ///     is in a different UTM Zone. The distance calculation is performed using the target's UTM coordinates
    ///     converted into this point's UTM zone. This only works for points within 2 zones of the instance.
    ///     For others, it reverts to a latitude/longitude based distance calculation.
    /// </remarks>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{UtmString}")]
    public class GeoPoint
    {
        /// <summary>
        ///     Standard utm zone - if set to 0, will automatically calculate
        /// </summary>
        private const int UpsZone = 0;

        #region Constructors

        /// <summary>
        ///     Initializes a new empty instance of <see cref="GeoPoint" />
        /// </summary>
        public GeoPoint()
        {
            // NaN in every coordinate makes IsValid false, so CalcUTM leaves easting and northing
            // as NaN until a latitude and longitude are set.
            _latitude = Double.NaN;
            _longitude = Double.NaN;
            _easting = Double.NaN;
            _northing = Double.NaN;

            _isUtmDirty = true;
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        public GeoPoint(GeoPoint gp)
        {
            // The source's UTM values are copied as they stand and marked clean, so the copy keeps
            // the source's zone even if it is not the standard zone.
            _latitude = gp.Latitude.WrapLatitude();
            _longitude = gp.Longitude.WrapLongitude();
            _absZone = Math.Abs(gp.Zone);
            _isNorth = gp.IsNorth;

            _easting = gp.Easting;
            _northing = gp.Northing;
            _isUtmDirty = false;
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="GeoPoint" />
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public GeoPoint(double latitude, double longitude)
        {
            _latitude = latitude.WrapLatitude();
            _longitude = longitude.WrapLongitude();
            // Hemisphere comes from the unwrapped input, so a latitude that wraps across the
            // equator can disagree with _isNorth until CalcUTM resets it.
            _isNorth = latitude >= 0;

            _easting = double.NaN;
            _northing = double.NaN;
            // Zone 0 means no zone is known yet; the first UTM read picks the standard zone for
            // the position.
            _absZone = UpsZone;
            _isUtmDirty = true;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="GeoPoint"/>. Either latitude of longitude can be NaN.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public GeoPoint(double? latitude, double? longitude)
        {
            var lat = latitude ?? Double.NaN;
            var lon = longitude ?? Double.NaN;

            _latitude = lat.WrapLatitude();
            _longitude = lon.WrapLongitude();

            // A null latitude gives false here, so a point without a latitude counts as southern.
            _isNorth =latitude is >= 0;
            _easting = Double.NaN;
            _northing = Double.NaN;
            _absZone = UpsZone;
            _isUtmDirty = true;
        }

        /// <summary>
        /// Creates GeoPoint where UTM zone and lat/lon values are already known.
        /// </summary>
        /// <remarks>Bypasses all validations, calculations, and checks.</remarks>
        public static GeoPoint CreateFast(double latitude, double longitude, int zone, bool isNorth, double easting, double northing)
        {
            return new GeoPoint
                       {
                           _latitude = latitude.WrapLatitude(),
                           _longitude = longitude.WrapLongitude(),
                           _isNorth = isNorth,
                           _absZone = Math.Abs(zone),

                           _easting = easting,
                           _northing = northing,
                           _isUtmDirty = false
                       };
        }
        
        /// <summary>
        /// Initializes a new instance of <see cref="GeoPoint"/> with already known latitude, longitude and UTM coordinates.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="zoneString">The UTM zone string, expressed as "11 S" or "11S"</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        public GeoPoint(double latitude, double longitude, string zoneString, double easting, double northing)
        {
            var isNorth = latitude >= 0;
            // Only a trailing hemisphere letter is removed; "11 S" leaves "11 ", which int.Parse
            // accepts because surrounding white space is allowed. Any other text throws
            // FormatException.
            zoneString = zoneString.TrimEnd('S', 'N', 's', 'n');
            var zone = int.Parse(zoneString);

            if (zone < 0) 
                zone = Math.Abs(zone);

            _latitude = latitude.WrapLatitude();
            _longitude = longitude.WrapLongitude();
            _isNorth = isNorth;
            _absZone = zone;
            _easting = easting;
            _northing = northing;
            _isUtmDirty = false;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="GeoPoint"/> from UTM coordinates and calculates latitude and longitude from them. May be slow.
        /// </summary>
        /// <param name="zoneString">The UTM zone string, expressed as "11 S" or "11S"</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        public GeoPoint(string zoneString, double easting, double northing)
        {
            // A trailing 'N' or 'n' marks north.
            var isNorth = zoneString.EndsWith('N') || zoneString.EndsWith('n');
            zoneString = zoneString.TrimEnd('S', 'N', 's', 'n');

            var zone = int.Parse(zoneString);
            // A negative zone number means southern and overrides any 'N' suffix, e.g. "-11N" is
            // zone 11 south.
            if (zone < 0)
            {
                zone = Math.Abs(zone);
                isNorth = false;
            }

            _isNorth = isNorth;
            _absZone = zone;
            _easting = easting;
            _northing = northing;
            _isUtmDirty = false;

            SetLatLonFromUtm();
        }

        /// <summary>
        /// Creates GeoPoint where UTM zone, Easting, and Northings, latitude and longitude are already known.
        /// </summary>
        /// <remarks>Bypasses all validations, calculations, and checks.</remarks>
        public static GeoPoint CreateFast(double latitude, double longitude, int zone, double easting, double northing)
        {
            return new GeoPoint
                       {
                           _latitude = latitude.WrapLatitude(),
                           _longitude = longitude.WrapLongitude(),
                           _easting = easting,
                           _northing = northing,
                           _absZone = Math.Abs(zone),
                           _isNorth = latitude >= 0 || zone >= 0,
                           _isUtmDirty = false
                       };
        }

        /// <summary>
        ///     Creates a copy of this <see cref="GeoPoint" />.
        /// </summary>
        /// <returns>The copy.</returns>
        public GeoPoint Clone() => CreateFast(Latitude, Longitude, Zone, IsNorth, Easting, Northing);

        /// <summary>
        ///     Initializes a new instance of <see cref="GeoPoint" />, specifying only a UTM Zone and Coordinates.
        /// </summary>
        /// <param name="zone">The UTM zone.</param>
        /// <param name="easting">The easting coordinate in the UTM zone.</param>
        /// <param name="northing">The northoing coordinate in the UTM zone.</param>
        public GeoPoint(int zone, double easting, double northing)
        {
            // A positive zone means north; zero or negative means south.
            _isNorth = zone > 0;
            _absZone = Math.Abs(zone);
            _easting = easting;
            _northing = northing;
            _isUtmDirty = false;

            SetLatLonFromUtm();
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="GeoPoint" />, specifying only a UTM Zone and Coordinates.
        /// </summary>
        /// <param name="absZone">The absolute UTM zone.</param>
        /// <param name="isNorth">True for the northern hemisphere.</param>
        /// <param name="easting">The easting coordinate in the UTM zone.</param>
        /// <param name="northing">The northoing coordinate in the UTM zone.</param>
        public GeoPoint(int absZone, bool isNorth, double easting, double northing)
        {
            // _isUtmDirty keeps its initializer value of true until SetLatLonFromUtm has derived
            // latitude and longitude from these values and marked them clean.
            _absZone = Math.Abs(absZone);
            _isNorth = isNorth;
            _easting = easting;
            _northing = northing;

            _absZone = Math.Abs(absZone);

            SetLatLonFromUtm();
        }

        /// <summary>
        /// Converts the stored UTM values to latitude and longitude. It may normalize _easting and
        /// _northing in place first. On any failure latitude and longitude become NaN, which makes
        /// the point invalid.
        /// </summary>
        private void SetLatLonFromUtm()
        {
            try
            {
                var lon = 0.0;
                var lat = 0.0;
                var zone = _absZone;
                // A negative easting is taken as lying past the west edge of the zone. It is moved
                // into the neighbouring zone to the west, and zone 1 wraps to 60, e.g. easting
                // -1000 in zone 12 becomes FalseEasting - 1000 in zone 11.
                if (_easting < 0)
                {
                    _easting += UtmConvert.FalseEasting;
                    // This tests the local absolute zone value, so no UTM recalculation is
                    // triggered here.
                    if (zone > 1)
                        zone--;
                    else
                        zone = 60;
                }

                // Brings northing into 0..FalseNorthing so a northing that includes the southern
                // false northing is still accepted.
                while (_northing > UtmConvert.FalseNorthing)
                {
                    _northing -= UtmConvert.FalseNorthing;
                }

                while (_northing < 0)
                {
                    _northing += UtmConvert.FalseNorthing;
                }

                UtmConvert.Reverse(zone, _isNorth, _easting, _northing, ref lat, ref lon);

                _latitude = lat.WrapLatitude();
                _longitude = lon.WrapLongitude();

                _isUtmDirty = false;
            }
            catch
            {
                _latitude = Double.NaN;
                _longitude = Double.NaN;
                _isUtmDirty = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the latitude.
        /// </summary>
        public double Latitude
        {
            get => _latitude;
            set
            {
                _latitude = value.WrapLatitude();
                // Any change to latitude or longitude invalidates the cached UTM values; the next
                // Easting, Northing or Zone read recalculates them in the standard zone.
                _isUtmDirty = true;
            }
        }

        /// <summary>
        ///     Gets or sets the longitude.
        /// </summary>
        public double Longitude
        {
            get => _longitude;
            set
            {
                _longitude = value.WrapLongitude();
                _isUtmDirty = true;
            }
        }

        /// <summary>
        /// Gets the Easting.
        /// </summary>
        public double Easting
        {
            get
            {
                // UTM values are computed lazily on first read, so a getter can change _absZone
                // and _isNorth as a side effect.
                CalcUTM(false);
                return _easting;
            }
        }

        /// <summary>
        /// Gets the Northing in meters.
        /// </summary>
        public double Northing
        {
            get
            {
                CalcUTM(false);
                return _northing;
            }
        }

        /// <summary>
        /// Adds FalseNorthing to northern points so that northings from both hemispheres can be
        /// compared or subtracted on one scale. Southern points keep their raw northing.
        /// </summary>
        public double TrueNorthing => (Northing) + (Latitude >= 0 ? UtmConvert.FalseNorthing : 0);

        /// <summary>
        /// Gets the UTM Zone
        /// </summary>
        public int AbsZone
        {
            get
            {
                CalcUTM(false);
                return Math.Abs(_absZone);
            }
        }

        /// <summary>
        /// Gets/Sets the UTM Zone.
        /// </summary>
        /// <returns>Negative value in the Southern Hemisphere</returns>
        public int Zone
        {
            get
            {
                CalcUTM(false);
                return _isNorth ? _absZone : -_absZone;
            }
            set
            {
                // Setting the same absolute zone does nothing, so a request to flip hemisphere
                // only through the sign of the value is ignored.
                if (_absZone != Math.Abs(value))
                {
                    _absZone = Math.Abs(value);
                    _isUtmDirty = true;
                    // Hemisphere follows latitude when it is known; the sign of the value is used
                    // only when latitude is NaN.
                    _isNorth = Latitude.IsNaN() ? value >= 0 : Latitude >= 0;

                    CalcUTM(true); //Calculate UTM, but keep this zone, not standard.
                }
            }
        }

        /// <summary>
        /// Setting this does not mark the UTM values dirty, so a later CalcUTM can overwrite it
        /// from latitude.
        /// </summary>
        public bool IsNorth
        {
            get => _isNorth;
            set => _isNorth = value;
        }

        /// <summary>
        /// Gets the UTM zone value, with the 'N' or 'S' extension.
        /// </summary>
        public string ZoneString => AbsZone + (IsNorth ? "N" : "S");

        /// <summary>
        ///     Returns a string like "11N 728812.0, 6018010.0".
        /// </summary>
        public string UtmString => $"{ZoneString} {Easting:#####0.0#}, {Northing:######0.0#}";

        /// <summary>
        ///     Returns a string like "30.30204199N, 98.30198765W".
        /// </summary>
        public string LatLonString => ToString();

        /// <summary>
        /// Reading the UTM fields here can trigger a UTM calculation.
        /// </summary>
        public string CsvString => $"{Latitude:F7},{Longitude:F7},{ZoneString},{Easting:F2},{Northing:F2}";

        public static string CsvHeaderString => "Latitude,Longitude,Zone,Easting,Northing";

        #endregion

        #region Methods

        /// <summary>
        /// Determines if this GeoPoint's utm zone coincides with that of the local coordinate system.
        /// </summary>
        /// <returns></returns>
        public bool IsInStandardZone() => StandardZone() == AbsZone;
        /// <summary>
        /// Gets the UTM zone, expressed as a number from 1 to 60, appropriate for this GeoPoint's latitude and longitude values.
        /// </summary>
        public int StandardZone() => UtmConvert.StandardZone(_latitude, _longitude);

        #region Utm Coordinates active calculations

        /// <summary>
        ///     Calculates the UTM coordinates, if not already calculated.
        /// </summary>
        /// <param name="keepCurrentZone">
        ///     Forces calculation to use current zone rather than normalize to
        ///     'standard' zone, which is dependent on latitude value)
        /// </param>
        /// <returns>Typically 'this' instance, i.e., an in-place modification.</returns>
        protected GeoPoint CalcUTM(bool keepCurrentZone = false)
        {
            // An invalid point never caches UTM values; easting and northing stay NaN and the
            // dirty flag is left as it was.
            if (!this.IsValid())
            {
                _easting = Double.NaN;
                _northing = Double.NaN;
                return this;
            }

            if (_isUtmDirty)
            {
                // Hemisphere always follows latitude here, even when keepCurrentZone forces a
                // non-standard zone.
                IsNorth = Latitude >= 0;
                int zone = 0;
                if (keepCurrentZone
                        ? UtmConvert.Forward(Latitude, Longitude, ref zone, ref _easting, ref _northing, _absZone)
                        : UtmConvert.Forward(Latitude, Longitude, ref zone, ref _easting, ref _northing))
                {
                    IsNorth = Latitude >= 0;
                    _absZone = Math.Abs(zone);
                    _isUtmDirty = false;
                }
                else
                {
                    _easting = Double.NaN;
                    _northing = Double.NaN;
                    // Left dirty so the conversion is tried again on the next read instead of
                    // caching a failure.
                    _isUtmDirty = true; // recalculate the next time this method is called
                }
            }

            return this;
        }

        #endregion

        public GeoPoint ToStandardZone() => ToZone(null);

        public GeoPoint ToZone(int? intoZone)
        {
            // A zone of 0 is treated like null and means the standard zone.
            if (intoZone != null)
                if (intoZone == 0)
                    intoZone = null;

            // Compares with the signed Zone, so the same absolute zone in the other hemisphere
            // does not take this shortcut.
            if (intoZone != null && intoZone.Value == Zone) return Clone();

            GeoPoint gp = new GeoPoint(_latitude, _longitude);
            try
            {
                int z = 0;
                // Writes straight into the new point's private fields; on failure a fresh point is
                // returned whose UTM values are calculated lazily in the standard zone.
                if (!UtmConvert.Forward(_latitude, _longitude, ref z, ref gp._easting, ref gp._northing, intoZone))
                    return new GeoPoint(_latitude, _longitude);

                // Setting Zone recomputes the UTM values in that zone with keepCurrentZone. This
                // matters because gp's cached values are still marked dirty, and a plain read
                // would otherwise recompute them in the standard zone.
                gp.Zone = z;
                gp = CreateFast(Latitude, Longitude, gp.Zone, gp.IsNorth, gp.Easting, gp.Northing);
            }
            catch (Exception)
            {
                return new GeoPoint(_latitude, _longitude);
            }

            return gp;
        }

        #region Distance methods

        /// <summary>
        ///     Returns the linear distance in degrees between this GeoPoint and a target GeoPoint.
        /// </summary>
        /// <param name="geoPoint">The target</param>
        /// <returns>Distance in degrees.</returns>
        public double Distance(GeoPoint geoPoint)
        {
            // Plain Euclidean distance in degrees. It ignores the meridians drawing closer toward
            // the poles and the wrap at ±180°, so it is only useful for ranking nearby points.
            return Math.Sqrt(Math.Pow((geoPoint._latitude - _latitude), 2) + Math.Pow((geoPoint._longitude - _longitude), 2));
        }

        /// <summary>
        ///     Calculates the distance between two points using their UTM coordinates distance formula.
        /// </summary>
        /// <param name="geoPoint">The target point.</param>
        /// <returns>Distance in meters.</returns>
        /// <remarks>
        ///     This is primarily a method for distance calculations of nearby points (north/south or east/west) and
        ///     near each others utm zone.  If the target is more than 2 zones away from us, reverts to a standard
        ///     latitude, longitude based calculation.
        /// </remarks>
        public double UtmDistance(GeoPoint geoPoint)
        {
            // More than two zones apart, projecting into one zone distorts too much, so a geodesic
            // distance from GeoCalculator is used instead.
            if (Math.Abs(geoPoint.AbsZone - AbsZone) > 2)
                return new GeoCalculator().Distance(geoPoint, this);

            GeoPoint gp = geoPoint.ToZone(Zone);
            return Math.Sqrt(UtmDistanceSquared(gp));
        }

        public double UtmDistanceSquared(GeoPoint gp)
        {
            // Uses TrueNorthing so that points on opposite sides of the equator are measured on
            // one northing scale.
            return (Math.Pow((gp.Easting - Easting), 2) + Math.Pow((gp.TrueNorthing - TrueNorthing), 2));
        }

        /// <summary>
        /// Distance squared to the target point, in latitude and longitude values.
        /// </summary>
        /// <param name="geoPoint">The target point.</param>
        /// <returns>Distance squared. in degrees</returns>
        public double DistanceSquared(GeoPoint geoPoint)
        {
            return (Math.Pow(geoPoint._latitude - _latitude, 2) + Math.Pow(geoPoint._longitude - _longitude, 2));
        }

        #endregion

        #region String conversion methods

        /// <summary>
        /// Returns the latitude and longitude as text.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Exactly 0 latitude prints as S and exactly 0 longitude prints as W.
            string latEntry = Latitude > 0 ? "N" : "S";
            string lonEntry = Longitude > 0 ? "E" : "W";
            double absLat = Math.Abs(Latitude);
            double absLon = Math.Abs(Longitude);
            return $"{absLat:0.######}{latEntry}, {absLon:0.######}{lonEntry}";
        }

        #endregion
        
        #region Equality and hashing methods

        /// <summary>
        /// Returns true if this GP is valid, i.e., has valid Lat/Lon values
        /// </summary>
        /// <returns></returns>
        public virtual bool IsValid()
        {
            if (double.IsNaN(this.Latitude) || double.IsNaN(this.Longitude))
                return false;

            return true;
        }

        public static bool IsValid(GeoPoint gp)
        {
            if (double.IsNaN(gp.Latitude) || double.IsNaN(gp.Longitude))
                return false;

            return true;
        }

        /// <summary>
        /// Equality comparison. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            GeoPoint gp = obj as GeoPoint;
            if (gp == null) return false;

            // Compares latitude and longitude only, within a tolerance of 1L; UTM fields and zone
            // play no part.
            return (gp.Latitude.VirtuallyEquals(Latitude, 1L) && gp.Longitude.VirtuallyEquals(Longitude, 1L));
        }

        public override int GetHashCode()
        {
            // The hash uses the exact doubles while Equals allows a tolerance, so points that are
            // nearly equal may hash differently.
            return Longitude.GetHashCode() ^ Latitude.GetHashCode();
        }

        #endregion
        #endregion

        public double UtmGridConvergence()
        {
            // Steps 0.001° north, or south above 80°, and returns in degrees the angle between
            // grid north and the direction of that step.
            double diff = Latitude < 80 ? 1E-03 : -1E-03;
            int zone   = Zone;
            GeoPoint tt = ToZone(zone);
            GeoPoint ll = new GeoPoint(Latitude + diff, Longitude).ToZone(zone);
            // Multiplying by the sign of the step makes the southward step at high latitudes give
            // the same angle a northward step would.
            double dx = (ll.Easting - tt.Easting) * Math.Sign(diff);
            double dy = (ll.TrueNorthing - tt.TrueNorthing) * Math.Sign(diff);
            return Math.Atan2(dx, dy) * 180/Math.PI;
        }

        public GeoPoint OffsetUtm(double eastingMeters, double northingMeters)
        {
            // Works on the TrueNorthing scale, so an offset that crosses the equator lands in the
            // correct hemisphere, e.g. 100 m south of the equator on that scale is FalseNorthing -
            // 100, which is southern.
            double dy = TrueNorthing + northingMeters;
            bool isNorthern = dy >= UtmConvert.FalseNorthing;
            // Keeps this point's absolute zone even when the offset runs past the zone edge; the
            // constructor then derives latitude and longitude from that zone.
            return new GeoPoint(AbsZone, isNorthern, Easting + eastingMeters, isNorthern ? dy - UtmConvert.FalseNorthing : dy);
        }

        protected double _easting;
        protected bool _isNorth;
        protected double _latitude;
        protected double _longitude;
        protected double _northing;
        protected int _absZone;
        protected bool _isUtmDirty = true;
    }
}
