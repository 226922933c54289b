using System;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    ///     Handles converting a coordinate from Google Maps Pseudo-Mercator projection to WGS84 Lat/Lon, and the reverse.
    /// </summary>
    public class GoogleProjection
    {
        private const double EarthRadius = 6378137.0;
        private const double CircumEarth = 2 * Math.PI * EarthRadius;
        /// <summary>
        /// Half the equatorial circumference, 20037508.34 m, which matches longitude 180°.
        /// </summary>
        private const double OriginShift = 2 * Math.PI * EarthRadius / 2.0; //i.e. 180 degrees in meters.
        private const double GoogleTileSize = 256.0;

        //Standard value of resolution for a zoom 0 tile, i.e. meters per pixel at zoom 0.
        private const double BaseResolution = 156543.03392804097;

        public static GeoPoint GoogleBingtoWGS84Mercator(Point point)
        {
            double mx = point.X;
            double my = point.Y;
            // Both axes are first scaled as if they were linear degrees; latitude is then run
            // through the inverse Mercator formula below.
            double lon = (mx / CircumEarth) * 360;
            double lat = (my / CircumEarth) * 360;

            lon = lon.WrapLongitude();

            // Inverse of the Mercator y formula, e.g. y = 0 gives latitude 0.
            lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(lat * Math.PI / 180.0)) - Math.PI / 2.0);
            // The wrap comes after the inverse Mercator step: y values beyond ±90 "degrees" are
            // latitudes above about 66° and are not folded.
            lat = lat.WrapLatitude();
            return new GeoPoint(lat, lon);
        }

        public static Point WGS84toGoogleBing(GeoPoint gpoint)
        {
            double lon = gpoint.Longitude;
            double lat = gpoint.Latitude;

            double mx = (lon / 180.0) * OriginShift;
            // Diverges as latitude nears ±90; web maps usually limit latitude to about ±85.05°.
            double my = (Math.Log(Math.Tan((90 + lat) * Math.PI / 360.0)) / (Math.PI / 180.0));
            my = my * OriginShift / 180.0;

            return new Point(mx, my);
        }

        //The resolution (pixels per meter) for the given zoom level (measured at Equator)
        public static double Resolution(int zoom)
        {
            // This is pixels per meter, not meters per pixel, e.g. zoom 0 gives 1/156543.03. The
            // division in GetGoogleBounds depends on that.
            return Math.Pow(2, zoom) / BaseResolution;
        }

        public static double WidthInMeters(GeoBounds bnds)
        {
            Point nw = WGS84toGoogleBing(bnds.NorthWest);
            Point se = WGS84toGoogleBing(bnds.SouthEast);
            return Math.Abs(nw.X - se.X);
        }

        public static double HeightInMeters(GeoBounds bnds)
        {
            Point nw = WGS84toGoogleBing(bnds.NorthWest);
            Point se = WGS84toGoogleBing(bnds.SouthEast);
            return Math.Abs(nw.Y - se.Y);
        }

        public static GeoBounds GetGoogleBounds(GeoPoint center, int zoom, double mapWidth, double mapHeight)
        {
            GeoBounds bnds = new GeoBounds();

            double res = Resolution(zoom);
            Point c = WGS84toGoogleBing(center);

            // Pixel offsets are turned into projected meters by dividing by pixels per meter. The
            // corner with larger x and y is then called se even though larger y is further north;
            // UpdateBounds takes care of ordering them.
            GeoPoint se = GoogleBingtoWGS84Mercator(new Point(c.X + mapWidth / 2.0 / res, c.Y + mapHeight / 2.0 / res));
            GeoPoint nw = GoogleBingtoWGS84Mercator(new Point(c.X - mapWidth / 2.0 / res, c.Y - mapHeight / 2.0 / res));

            bnds.UpdateBounds(nw);
            bnds.UpdateBounds(se);

            return bnds;
        }

        public static int CalcZoomLevel(GeoBounds b, double mapWidth)
        {
            double lonDiff = Math.Max(b.Width, b.Height);
            // The larger of width and height is used, and both are treated as degrees of longitude
            // across 360°, e.g. 1024 px showing 45° gives floor(log2(1024*360/45/256)) = 5.
            return (int)Math.Floor(Math.Log(mapWidth * 360 / lonDiff / GoogleTileSize) / Math.Log(2));
        }
    }
}
