/*
 * Holds a latitude/longitude rectangle whose edges start as NaN until set, and grows, squares,
 * stretches, tests and formats it. Edge setters wrap every value, and SetBoundaries orders the
 * edges so that a box wider than 180 degrees of longitude is stored as one crossing the
 * antimeridian, with East less than West. Sizes in meters come from converting the NorthWest and
 * SouthEast corners to UtmZone, which is filled from the NorthWest corner when left at 0. The
 * stretch, square and round-up methods change this instance in place and return it, while
 * GetExpanded, Clone and FromBounds build new ones.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure {
    [Serializable, DebuggerDisplay("{NorthWest.UtmString} -TO- {SouthEast.UtmString")]
    public class GeoBounds {
        /// <summary>
        /// NaN marks an edge not yet set; Initialized and IsValid both fail while any edge is NaN,
        /// and the default constructor leaves all four this way.
        /// </summary>
        private double _east = double.NaN;
        private double _north = double.NaN;
        private double _south = double.NaN;
        private double _west = double.NaN;
        public GeoBounds() {
        }

        public string Name { get; set; }

        /// <summary>
        /// Copy does nothing for null, so a null argument gives an uninitialized box.
        /// </summary>
        public GeoBounds(GeoBounds bounds) {
            Copy(bounds);
        }

        /// <summary>
        /// UtmZone is taken from the northwest corner before SetBoundaries runs, so the fallback
        /// there keeps this zone unless it is 0.
        /// </summary>
        public GeoBounds(GeoPoint nw, GeoPoint se) {
            var north = nw.Latitude;
            var west = nw.Longitude;
            var south = se.Latitude;
            var east = se.Longitude;
            UtmZone = nw.Zone;
            SetBoundaries(north, south, east, west);
        }

        /// <summary>
        /// Puts the larger latitude in North whatever the argument order. For longitude, a gap of
        /// at most 180 degrees keeps the larger value as East; a wider gap is read as a box across
        /// the antimeridian, so e=170 and w=-170 (gap 340) give West 170 and East -170.
        /// </summary>
        private void SetBoundaries(double n, double s, double e, double w) {
            North = Math.Max(n, s);
            South = Math.Min(n, s);
            if (Math.Abs(e - w) <= 180) {
                East = Math.Max(e, w);
                West = Math.Min(e, w);
            } else {
                West = Math.Max(e, w);
                East = Math.Min(e, w);
            }

            // Only fills UtmZone while it is still 0; a zone already set by a constructor or
            // caller is kept.
            if (IsValid()) UtmZone = UtmZone == 0 ? NorthWest.Zone : UtmZone;
        }
        /// <summary>
        /// Each edge is wrapped before SetBoundaries orders them, so arguments given in the wrong
        /// order still give North at or above South.
        /// </summary>
        public GeoBounds(double north, double west, double south, double east, int utmZone) {
            UtmZone = utmZone;
            var n = north.WrapLatitude();
            var s = south.WrapLatitude();
            var e = east.WrapLongitude();
            var w = west.WrapLongitude();
            SetBoundaries(n, s, e, w);
        }
        public GeoBounds(double north, double west, double south, double east) {
            var n = north.WrapLatitude();
            var s = south.WrapLatitude();
            var e = east.WrapLongitude();
            var w = west.WrapLongitude();
            SetBoundaries(n, s, e, w);
        }

        /// <summary>
        /// Checks only for NaN; the range checks live in IsValid.
        /// </summary>
        private bool Initialized => !double.IsNaN(North) && !double.IsNaN(South) && !double.IsNaN(East) && !double.IsNaN(West);

        public double North
        {
            get => _north;
            // Every edge setter wraps its value, so out-of-range numbers assigned here, through
            // Copy or in object initializers, are stored wrapped.
            set => _north = value.WrapLatitude();
        }

        public double South
        {
            get => _south;
            set => _south = value.WrapLatitude();
        }

        public double East
        {
            get => _east;
            set => _east = value.WrapLongitude();
        }

        public double West
        {
            get => _west;
            set => _west = value.WrapLongitude();
        }

        /// <summary>
        /// Measures with LongitudeDiff from West to East rather than plain subtraction, and drops
        /// the sign.
        /// </summary>
        public double Width => Math.Abs(West.LongitudeDiff(East));

        public int UtmZone { get; set; }

        /// <summary>
        /// Both corners are converted to the same UtmZone before their eastings are subtracted,
        /// giving meters within one zone; an invalid box gives 0.
        /// </summary>
        public double UtmWidth => !IsValid()
            ? 0
            : Math.Abs((SouthEast.ToZone(UtmZone)).Easting - NorthWest.ToZone(UtmZone).Easting);

        /// <summary>
        /// Subtracts the southeast corner's TrueNorthing from the northwest one's in the shared
        /// zone, giving meters; an invalid box gives 0.
        /// </summary>
        public double UtmHeight {
            get {
                if (!IsValid()) return 0;
                var nw = NorthWest.ToZone(UtmZone);
                var se = SouthEast.ToZone(UtmZone);
                var nwNorthing = nw.TrueNorthing;
                var seNorthing = se.TrueNorthing;
                return nwNorthing - seNorthing;
            }
        }

        public double UtmArea => UtmHeight * UtmWidth;

        /// <summary>
        /// In degrees, unlike UtmHeight.
        /// </summary>
        public double Height => North - South;

        /// <summary>
        /// Returns the same point as NorthWest.
        /// </summary>
        public GeoPoint TopLeft => new GeoPoint(North, West).ToZone(UtmZone);

        public GeoPoint NorthWest => new GeoPoint(North, West).ToZone(UtmZone);

        public GeoPoint SouthEast => new GeoPoint(South, East).ToZone(UtmZone);

        /// <summary>
        /// Moves each corner outward by the given meters in its own UTM zone and builds a new box
        /// from the results, leaving this one unchanged; the copy keeps this UtmZone. Example:
        /// meters 50 subtracts 50 from the northwest easting and adds 50 to its northing.
        /// </summary>
        public GeoBounds GetExpanded(double meters) {
            var nw = new GeoPoint(NorthWest.Zone, NorthWest.Easting - meters, NorthWest.Northing + meters);
            var se = new GeoPoint(SouthEast.Zone, SouthEast.Easting + meters, SouthEast.Northing - meters);
            return new GeoBounds(nw, se) { UtmZone = this.UtmZone };
        }
        /// <summary>
        /// Like GetExpanded but adds margin only above and below.
        /// </summary>
        public GeoBounds GetExpandedVertical(double meters) {
            var nw = new GeoPoint(NorthWest.Zone, NorthWest.Easting, NorthWest.Northing + meters);
            var se = new GeoPoint(SouthEast.Zone, SouthEast.Easting, SouthEast.Northing - meters);
            return new GeoBounds(nw, se) { UtmZone = this.UtmZone };
        }

        public GeoBounds MakeSquare() {
            return MakeSquare(NorthWest.Zone);
        }

        /// <summary>
        /// Sets UtmZone, then changes this box in place so the shorter side grows equally at both
        /// ends. Example: width 1000 m and height 600 m give dx 400, so 200 m go on above through
        /// StretchNorthWest and 200 m below through StretchSouthEast, ending at 1000 by 1000.
        /// </summary>
        public GeoBounds MakeSquare(int utmZone) {
            UtmZone = utmZone;
            if (UtmWidth.VirtuallyEquals(UtmHeight, 1000000)) return this;
            if (UtmWidth > UtmHeight) {
                var dx = UtmWidth - UtmHeight;
                StretchNorthWest(0, dx / 2);
                StretchSouthEast(0, dx / 2);
            }
            else {
                var dy = UtmHeight - UtmWidth;
                StretchNorthWest(dy / 2, 0);
                StretchSouthEast(dy / 2, 0);
            }
            return this;
        }

        public GeoBounds GetDiagonalSquared() {
            return GetDiagonalSquared(UtmZone);
        }

        /// <summary>
        /// Grows both sides to the diagonal length, split evenly between the two corners, so any
        /// rotation of the original box about its center fits inside. Example: width 300 m and
        /// height 400 m give a diagonal of 500, left 200 and down 100, so each corner moves 100 m
        /// sideways and 50 m vertically, ending at 500 by 500.
        /// </summary>
        public GeoBounds GetDiagonalSquared(int utmZone) {
            UtmZone = utmZone;
            var h = UtmWidth.Hypotenuse(UtmHeight);
            var left = (h - UtmWidth);
            var down = (h - UtmHeight);
            StretchNorthWest(left / 2, down / 2);
            StretchSouthEast(left / 2, down / 2);
            return this;
        }
        /// <summary>
        /// Null or uninitialized input yields a new empty box instead of a copy.
        /// </summary>
        public static GeoBounds FromBounds(GeoBounds bounds) {
            if (bounds != null && bounds.Initialized) {
                var newBounds = new GeoBounds();
                newBounds.Copy(bounds);
                return newBounds;
            }
            return new GeoBounds();
        }
        public GeoBounds Clone() {
            var newBounds = new GeoBounds();
            newBounds.Copy(this);
            return newBounds;
        }

        /// <summary>
        /// A null argument leaves this box unchanged. Values pass through the edge setters, so they
        /// are wrapped again, and Name and UtmZone are copied along with the edges.
        /// </summary>
        public void Copy(GeoBounds bounds) {
            if (bounds == null) return;
            Name = bounds.Name;
            East = bounds.East;
            West = bounds.West;
            North = bounds.North;
            South = bounds.South;
            UtmZone = bounds.UtmZone;
        }

        /// <summary>
        /// Combines Width and Height in degrees, not meters; an uninitialized box gives 0.
        /// </summary>
        public double Diagonal() {
            if (!Initialized) return 0;
            return Width.Hypotenuse(Height);
        }

        /// <summary>
        /// Expand the GeoBounds to include the specified bounds.
        /// Assume that the GeoBounds should always be smaller than ~170 degrees in longitude.
        /// Therefore, if the object and the bounds to merge with bracket the -180 to 180 boundary, 
        /// we need to adjust the West and East values of one of them by 360 degrees.
        /// In this case, we normalize the bounds to positive longitudes. West or East may be > 180 after this.
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public GeoBounds UpdateBounds(GeoBounds bounds) {
            // An invalid argument leaves this box as it is, and an invalid receiver simply takes a
            // copy of the argument.
            if (!bounds.IsValid()) {
                return this;
            }

            if (!IsValid()) {
                Copy(bounds);
            } else {
                var thisEast = East;
                var thisWest = West;
                var boundsEast = bounds.East;
                var boundsWest = bounds.West;
                var boundsMinLong = Math.Min(thisWest, boundsWest);
                var boundsMaxLong = Math.Max(thisEast, boundsEast);
                // Example: this box spans 170 to 175 and the other -175 to -170. The raw span is
                // -175 to 175, over 180, so the negatives get 360 added: the other becomes 185 to
                // 190 and the merged span 170 to 190, and SetBoundaries then passes 190 through
                // the East setter's wrap.
                if (Math.Abs(boundsMaxLong - boundsMinLong) > 180) {
                    // We span the international date line, add 360 to any longitude < 0
                    if (East < 0) thisEast = East + 360;
                    if (bounds.East < 0) boundsEast = bounds.East + 360;
                    if (West < 0) thisWest = West + 360;
                    if (bounds.West < 0) boundsWest = bounds.West + 360;
                    boundsMinLong = Math.Min(thisWest, boundsWest);
                    boundsMaxLong = Math.Max(thisEast, boundsEast);
                }
                var boundsMinLat = Math.Min(South, bounds.South);
                var boundsMaxLat = Math.Max(North, bounds.North);
                SetBoundaries(boundsMaxLat, boundsMinLat, boundsMaxLong, boundsMinLong);
            }
            return this;
        }

        /// <summary>
        /// The first valid point on an uninitialized box makes it zero-sized at that point. After
        /// that, latitude always grows to include the point, and UtmZone is filled from NorthWest
        /// only if it is still 0.
        /// </summary>
        public GeoBounds UpdateBounds(GeoPoint point) {
            if (point == null || !point.IsValid()) return this;
            if (Initialized) {
                North = Math.Max(North, point.Latitude);
                South = Math.Min(South, point.Latitude);
                // East below West means the box crosses the antimeridian. There, East moves only
                // when it and the point are both negative, and West only when both are positive.
                // Example: West 170, East -170 and a point at -165 give East -165, while a point
                // at longitude 0 leaves both edges unchanged.
                if (East < West) {
                    if (East < 0 && point.Longitude < 0)
                        East = Math.Max(East, point.Longitude);
                    if (West > 0 && point.Longitude > 0)
                        West = Math.Min(West, point.Longitude);
                }
                else {
                    West = Math.Min(West, point.Longitude);
                    East = Math.Max(East, point.Longitude);
                }
            }
            else {
                North = point.Latitude;
                South = point.Latitude;
                East = point.Longitude;
                West = point.Longitude;
            }
            if (IsValid()) UtmZone = UtmZone == 0 ? NorthWest.Zone : UtmZone;
            return this;
        }
        public GeoPoint CenterPoint() {
            // An uninitialized box returns a default GeoPoint converted to UtmZone.
            if (!Initialized) return new GeoPoint().ToZone(UtmZone);
            // Longitude is West plus half of LongitudeDiff rather than the mean of East and West;
            // latitude is the plain mean.
            var east = this.West.LongitudeDiff(this.East);

            var geoPoint = new GeoPoint((this.North + this.South) / 2, this.West + east / 2);
            return geoPoint.ToZone(UtmZone);
        }

        /// <summary>
        /// Requires set edges within ±90 and ±180, with North at or above South; East below West is
        /// allowed because it encodes an antimeridian crossing.
        /// </summary>
        public bool IsValid() {
            return Initialized &&
                   !double.IsNaN(North) && !double.IsNaN(South) && !double.IsNaN(East) && !double.IsNaN(West) &&
                   North <= 90 && North >= -90 && South <= 90 && South >= -90 &&
                   East >= -180 && East <= 180 && West >= -180 && West <= 180 &&
                   North >= South;
        }

        /// <summary>
        /// True only when all four edges of the argument lie inside this box, using the same
        /// inclusive tests as for points.
        /// </summary>
        public bool Contains(GeoBounds bounds) {
            return ContainsLatitude(bounds.North) && ContainsLatitude(bounds.South) && ContainsLongitude(bounds.West) &&
                   ContainsLongitude(bounds.East);
        }

        public bool Contains(GeoPoint point) {
            // An uninitialized box or a null point contains nothing.
            if (!Initialized || point == null) return false;
            var inLong = ContainsLongitude(point.Longitude);
            var inLat = ContainsLatitude(point.Latitude);
            return inLong && inLat;
        }

        private bool ContainsLatitude(double latitude) {
            var n = North;
            var s = South;
            // Orders the pair so n holds the smaller latitude; the test is inclusive at both ends.
            if (n > s) Utils.Swap(ref n, ref s);

            return n <= latitude && latitude <= s;
        }

        /// <summary>
        /// A value equal to either edge counts as inside. Otherwise the open interval between the
        /// smaller and larger edge is tested, and the answer is inverted when the edges are more
        /// than 180 apart. Example: West 170 and East -170 give the interval -170 to 170; 175 is
        /// outside it, and the 340 gap flips that to inside.
        /// </summary>
        private bool ContainsLongitude(double longitude) {
            var e = Math.Max(East, West);
            var w = Math.Min(East, West);
            if (w == longitude || longitude == e) return true;
            var r = w < longitude && longitude < e;
            if (Math.Abs(East - West) > 180) r = !r;
            return r;
        }

        /// <summary>
        /// Takes the overlap of the two boxes edge by edge with region's zone and keeps it only if
        /// both boxes contain it; otherwise it returns an empty box carrying region's UtmZone.
        /// </summary>
        public GeoBounds Intersection(GeoBounds region) {
            var regionAdjusted = new GeoBounds {
                North = Math.Min(region.North, this.North),
                South = Math.Max(region.South, this.South),
                East = Math.Min(region.East, this.East),
                West = Math.Max(region.West, this.West),
                UtmZone = region.UtmZone
            };
            if (this.Contains(regionAdjusted) && region.Contains(regionAdjusted)) {
                return regionAdjusted;
            }

            return new GeoBounds { UtmZone = region.UtmZone };
        }

        /// <summary>
        /// Checks in order and returns the message for the first problem found, ending with a
        /// success message.
        /// </summary>
        public string ErrorString() {
            if (double.IsNaN(North)) return InvalidBoundaryString("North");
            if (double.IsNaN(South)) return InvalidBoundaryString("South");
            if (double.IsNaN(East)) return InvalidBoundaryString("East");
            if (double.IsNaN(West)) return InvalidBoundaryString("West");
            if (!(North <= 90) && North >= -90) return InvalidBoundaryRangeString("North", 90, -90);
            if (!(South <= 90) && South >= -90) return InvalidBoundaryRangeString("South", 90, -90);
            if (!(East <= 180) && East >= -180) return InvalidBoundaryRangeString("East", 180, -180);
            if (!(West <= 180) && West >= -180) return InvalidBoundaryRangeString("West", 180, -180);
            if (!(North >= South)) return "North must be greater than South.";
            // East below West is reported only when the edges are less than 180 apart; a wider gap
            // is accepted as an antimeridian crossing.
            if (East < West && Math.Abs(East - West) < 180)
                return $"East ({East:F1}) must be greater than West ({West:F1}).";
            return "Bounds are good.";
        }

        private string InvalidBoundaryRangeString(string direction, int hi, int lo) =>
            $"{direction} must be between {hi} and {lo}";

        private string InvalidBoundaryString(string direction) => direction + " value must be a number.";
        /// <summary>
        /// Prints the edges to six decimals in N, W, S, E order, or (Uninitialized) while any edge
        /// is NaN.
        /// </summary>
        public string ToString(string delimiter = ",") {
            return Initialized ? DelimitedString(delimiter) : string.Format("(Uninitialized)");
        }
        /// <summary>
        /// Both corners go to one zone, the northwest corner's unless another is given. With no
        /// delimiter a labelled text is returned; otherwise four numbers: min easting, max easting,
        /// south TrueNorthing, north TrueNorthing.
        /// </summary>
        public string ToUtmString(int? utmZone = null, string delimiter = "") {
            var nw = NorthWest;
            var zone = utmZone ?? nw.Zone;
            nw = nw.ToZone(zone);
            var se = SouthEast.ToZone(zone);
            var minEasting = Math.Min(nw.Easting, se.Easting);
            var maxEasting = Math.Max(nw.Easting, se.Easting);
            var nwTN = nw.TrueNorthing;
            var seTN = se.TrueNorthing;
            if (delimiter == "") {
                return $"Easting: {minEasting:F1}-{maxEasting:F1} Northing:{seTN:F1}-{nwTN:F1}";
            }

            return $"{minEasting:F1}{delimiter}{maxEasting:F1}{delimiter}{seTN:F1}{delimiter}{nwTN:F1}";
        }
        private string DelimitedString(string delimiter) {
            return $"N {North:0.000000}{delimiter}W {West:0.000000}{delimiter}S {South:0.000000}{delimiter}E {East:0.000000}";
        }

        public string CsvString => DelimitedString(",");

        /// <summary>
        /// Stretch the boundaries towards the North West corner by the specified amounts.
        /// Keep the South East corner constant.
        /// </summary>
        /// <param name="dw">Increased distance horizontally in meters towards the North West corner</param>
        /// <param name="dh">Increased distance vertically (up) in meters towards the North West</param>
        public void StretchNorthWest(double dw, double dh) {
            // Only North and West are reassigned, so the southeast corner stays put.
            var tl = NorthWest.ToZone(UtmZone);
            var north = tl.IsNorth;
            var h = tl.Northing + dh;
            // A southern-hemisphere northing pushed past the false northing is moved into the
            // northern hemisphere by subtracting it, so the new corner can sit north of the
            // equator.
            if (h > UtmConvert.FalseNorthing && !NorthWest.IsNorth) {
                h -= UtmConvert.FalseNorthing;
                north = true;
            }
            var w = (tl.Easting - dw);
            // Easting is clamped at 0.
            if (w < 0) w = 0;
            var gp = new GeoPoint(UtmZone, north, w, h);

            North = gp.Latitude;
            West = gp.Longitude;
        }

        /// <summary>
        /// Stretch the boundaries towards the South East corner by the specified amounts.
        /// Keep the North West corner constant.
        /// </summary>
        /// <param name="dw">Increased distance horizontally in meters towards the South East</param>
        /// <param name="dh">Increased distance vertically (down) in meters towards the South East</param>
        public GeoBounds StretchSouthEast(double dw, double dh) {
            // Only South and East change, so the northwest corner stays put; returns this for
            // chaining.
            var br = SouthEast.ToZone(UtmZone);
            var north = br.IsNorth;
            var h = (br.Northing - dh);
            // A northing pushed below 0 crosses into the southern hemisphere, where the false
            // northing is added back.
            if (h < 0) {
                h += UtmConvert.FalseNorthing;
                north = false;
            }

            var gp = new GeoPoint(UtmZone, north, br.Easting + dw, h);
            South = gp.Latitude;
            East = gp.Longitude;
            return this;
        }

        /// <summary>
        /// Grows the box in place to whole multiples of step, stretching toward the southeast only.
        /// Example: step 100 turns a width of 250 m and a height of 120 m into 300 and 200, so
        /// StretchSouthEast gets 50 and 80.
        /// </summary>
        public GeoBounds RoundUpSize(double step) {
            var width = Math.Ceiling(UtmWidth / step) * step;
            var height = Math.Ceiling(UtmHeight / step) * step;
            StretchSouthEast(width - UtmWidth, height - UtmHeight);
            return this;
        }

        /// <summary>
        /// The same reference gives true; otherwise the four edges are compared with
        /// VirtuallyEquals, and Name and UtmZone are not compared.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is not GeoBounds bounds) return false;
            if (base.Equals(obj)) return true;
            return
                bounds.East.VirtuallyEquals(East, 1)
                && bounds.West.VirtuallyEquals(West, 1)
                && bounds.North.VirtuallyEquals(North, 1)
                && bounds.South.VirtuallyEquals(South, 1);
        }
    }
}
