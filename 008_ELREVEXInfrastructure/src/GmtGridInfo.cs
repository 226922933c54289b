/*
 * Parses the single tab-separated record from grdinfo -C into numeric fields and a GeoBounds
 * region. Returns null when the text is too short or any field fails to parse.
 */
using System;
using System.Globalization;

namespace ELREVEX.Infrastructure
{
    public class GmtGridInfo
    {
        public string Name { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
        public double MinZ { get; set; }
        public double MaxZ { get; set; }
        public double XStep { get; set; }
        public double YStep { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public GeoBounds Region { get; set; }

        public static GmtGridInfo FromString(string gridInfoStr, bool isUtm = false, int? utmZone = null)
        {
            // A UTM region needs a zone to build its corner points, so this combination throws
            // instead of returning null.
            if (isUtm && utmZone == null)
                throw new Exception("Cannot read GMT grid info from string. No UTM zone provided to define region.");

            var parts = gridInfoStr.Split('\t');
            // Text with fewer than ten tab-separated fields, including empty output, gives null.
            if (parts.Length < 10)
                return null;

            try
            {
                // Field order is name, x min/max, y min/max, z min/max, x and y step, then column
                // count before row count. A missing or non-numeric field ends in the catch below
                // and returns null.
                var gi = new GmtGridInfo
                             {
                                 Name = parts[0],
                                 MinX = double.Parse(parts[1], CultureInfo.InvariantCulture),
                                 MaxX = double.Parse(parts[2], CultureInfo.InvariantCulture),
                                 MinY = double.Parse(parts[3], CultureInfo.InvariantCulture),
                                 MaxY = double.Parse(parts[4], CultureInfo.InvariantCulture),
                                 MinZ = double.Parse(parts[5], CultureInfo.InvariantCulture),
                                 MaxZ = double.Parse(parts[6], CultureInfo.InvariantCulture),
                                 XStep = double.Parse(parts[7], CultureInfo.InvariantCulture),
                                 YStep = double.Parse(parts[8], CultureInfo.InvariantCulture),
                                 ColumnCount = int.Parse(parts[9], CultureInfo.InvariantCulture),
                                 RowCount = int.Parse(parts[10], CultureInfo.InvariantCulture)
                             };

                // In UTM mode the corners use the (zone, easting, northing) constructor, where a
                // positive zone means north and a negative one south. Otherwise x is taken as
                // longitude and y as latitude.
                gi.Region = isUtm
                                ? new GeoBounds(new GeoPoint(utmZone.Value, gi.MinX, gi.MinY),
                                                new GeoPoint(utmZone.Value, gi.MaxX, gi.MaxY))
                                : new GeoBounds(north: gi.MaxY, west: gi.MinX, south:gi.MinY, east: gi.MaxX);

                return gi;
            }
            catch
            {
                return null;
            }
        }
    }
}
