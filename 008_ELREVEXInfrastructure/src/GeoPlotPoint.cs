/*
 * Pairs a fish position, held in the inherited GeoPoint fields, with a separate boat GeoPoint and
 * a reading time, along with path-end and deleted markers. It supports validity checks over both
 * positions, zone conversion, timing between readings, a box test on the fish position and a
 * hand-built JSON form.
 */
using System;
using System.Globalization;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure {
    public class GeoPlotPoint : GeoPoint {
        public GeoPlotPoint() {
            BoatGeoPoint = new GeoPoint();
        }

        public GeoPlotPoint(DateTime time) {
            BoatGeoPoint = new GeoPoint();
            ReadingTime = time;
        }

        /// <summary>
        /// The fish point goes to the base constructor, so Latitude and Longitude on this object
        /// are the fish's, while the boat point is stored by reference.
        /// </summary>
        public GeoPlotPoint(DateTime readingTime, GeoPoint fishPoint, GeoPoint boatPoint) : base(fishPoint) {
            BoatGeoPoint = boatPoint;
            ReadingTime = readingTime;
        }

        public GeoPlotPoint(DateTime readingTime, double boatLatitude, double boatLongitude, double fishLatitude, double fishLongitude, DateTime? deleted = null) :
            base(fishLatitude, fishLongitude) {
            ReadingTime = readingTime;
            BoatGeoPoint = new GeoPoint(boatLatitude, boatLongitude);
            BoatGeoPoint.IsValid();
            Deleted = deleted;
        }

        public bool IsPathEnd { get; set; }
        public DateTime ReadingTime { get; set; }
        public GeoPoint BoatGeoPoint { get; private set; }
        /// <summary>
        /// Built anew from the inherited coordinates on each access, so changes to it do not reach
        /// this object.
        /// </summary>
        public GeoPoint FishGeoPoint => new GeoPoint(Latitude, Longitude);
        public double BoatLatitude => BoatGeoPoint.Latitude;
        public double BoatLongitude => BoatGeoPoint.Longitude;

        /// <summary>
        /// Duration makes the result absolute, so argument order does not matter: readings at
        /// 10:00:05 and 10:00:02 give 3 seconds either way.
        /// </summary>
        public TimeSpan DurationTo(GeoPlotPoint nextGeoPoint) {
            return ReadingTime.Subtract(nextGeoPoint.ReadingTime).Duration();
        }

        /// <summary>
        /// Valid only when both the fish and boat positions pass the inherited check.
        /// </summary>
        public override bool IsValid() {
            return IsValid(FishGeoPoint) && IsValid(BoatGeoPoint);
        }

        /// <summary>
        /// The copy carries only the time and both positions; IsPathEnd and Deleted keep their
        /// defaults.
        /// </summary>
        public GeoPlotPoint ToZone(int? newZone) {
            return new GeoPlotPoint(ReadingTime, FishGeoPoint.ToZone(newZone), BoatGeoPoint.ToZone(newZone));
        }
        public DateTime? Deleted { get; set; }

        public string ToJson() {
            return ToJson(this);
        }

        /// <summary>
        /// The JSON is written by hand. The numbers use the invariant culture's double.ToString(),
        /// and the time uses the round-trip "O" format. AbsZone is written as the zone and the
        /// hemisphere goes in isNorth.
        /// </summary>
        public static string ToJson(GeoPlotPoint p1) {
            return
                $" {{   \"time\": \"{p1.ReadingTime.ToString("O")}\",\"boat\": {{\"latitude\":{p1.BoatGeoPoint.Latitude.ToString(CultureInfo.InvariantCulture)},\"longitude\":{p1.BoatGeoPoint.Longitude.ToString(CultureInfo.InvariantCulture)},\"easting\":{p1.BoatGeoPoint.Easting.ToString(CultureInfo.InvariantCulture)},\"northing\":{p1.BoatGeoPoint.Northing.ToString(CultureInfo.InvariantCulture)},\"zone\":{p1.BoatGeoPoint.AbsZone.ToString()},\"isNorth\":{(p1.BoatGeoPoint.IsNorth ? "true" : "false")}}},\"fish\": {{\"latitude\":{p1.FishGeoPoint.Latitude.ToString(CultureInfo.InvariantCulture)},\"longitude\":{p1.FishGeoPoint.Longitude.ToString(CultureInfo.InvariantCulture)},\"easting\":{p1.FishGeoPoint.Easting.ToString(CultureInfo.InvariantCulture)},\"northing\":{p1.FishGeoPoint.Northing.ToString(CultureInfo.InvariantCulture)},\"zone\":{p1.FishGeoPoint.AbsZone.ToString()},\"isNorth\":{(p1.FishGeoPoint.IsNorth ? "true" : "false")}}}}}";
        }

        /// <summary>
        /// Tests the fish position's Easting against the X values and its TrueNorthing against the
        /// Y values of the two points.
        /// </summary>
        public bool IsIn(Point startPoint, Point endPoint, double mapAngle) {
            return FishGeoPoint.Easting.IsBetween(startPoint.X, endPoint.X) &&
                   FishGeoPoint.TrueNorthing.IsBetween(startPoint.Y, endPoint.Y);
        }
    }
}
