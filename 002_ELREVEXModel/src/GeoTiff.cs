using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using MathNet.Numerics.LinearAlgebra;

namespace ELREVEX.Model
{
    /// <summary>
    /// Reads and writes GeoTIFF images through WPF's TIFF codec: the georeference lives in the
    /// ModelPixelScale (33550), ModelTiepoint (33922) and GeoKeyDirectory (34735) tags. Projected
    /// images are WGS84 UTM (EPSG 326zz north, 327zz south) in metres; geographic ones are WGS84
    /// (EPSG 4326) in degrees.
    /// </summary>
    public class GeoTiff
    {
        public enum ModelTypes
        {
            Unknown = 0,
            Projected = 1,
            Geographic = 2,
        }

        private const string PixelScaleQuery = "/ifd/{ushort=33550}";
        private const string TiepointQuery = "/ifd/{ushort=33922}";
        private const string GeoKeyQuery = "/ifd/{ushort=34735}";

        private const ushort GTModelTypeGeoKey = 1024;
        private const ushort GTRasterTypeGeoKey = 1025;
        private const ushort GeographicTypeGeoKey = 2048;
        private const ushort ProjectedCSTypeGeoKey = 3072;
        private const ushort RasterPixelIsArea = 1;
        private const ushort Wgs84 = 4326;
        private const int Wgs84UtmNorth = 32600;
        private const int Wgs84UtmSouth = 32700;

        /// <summary>Size of a pixel along x: metres when projected, degrees when geographic.</summary>
        public double DXScale { get; set; }

        /// <summary>Size of a pixel along y: metres when projected, degrees when geographic.</summary>
        public double DYScale { get; set; }

        public ushort ImageWidth { get; set; }
        public ushort ImageHeight { get; set; }

        /// <summary>Easting or longitude of the image's left edge.</summary>
        public double Left { get; set; }

        /// <summary>Northing or latitude of the image's top edge.</summary>
        public double Top { get; set; }

        public int UtmZone { get; set; }
        public bool IsUtmNorth { get; set; } = true;
        public ModelTypes Geomodel { get; set; }
        public ProjectionTypes ProjectionType { get; set; }
        public BitmapSource BitmapSource { get; set; }

        /// <summary>
        /// Reads the image and its georeference. False when the file has no pixel scale, tie
        /// point or model type this class understands.
        /// </summary>
        public bool Import(string filePath)
        {
            using var stream = File.OpenRead(filePath);
            var decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var frame = decoder.Frames[0];
            if (frame.Metadata is not BitmapMetadata meta) return false;

            var scale = ToDoubles(meta.GetQuery(PixelScaleQuery));
            var tiepoint = ToDoubles(meta.GetQuery(TiepointQuery));
            var keys = ToUShorts(meta.GetQuery(GeoKeyQuery));
            if (scale == null || scale.Length < 2 || tiepoint == null || tiepoint.Length < 6 || keys == null || keys.Length < 4)
                return false;

            DXScale = scale[0];
            DYScale = scale[1];
            // The tie point links raster (i, j) to model (x, y); it is usually the top left pixel.
            Left = tiepoint[3] - tiepoint[0] * DXScale;
            Top = tiepoint[4] + tiepoint[1] * DYScale;

            Geomodel = (ModelTypes)(GetKey(keys, GTModelTypeGeoKey) ?? 0);
            switch (Geomodel)
            {
                case ModelTypes.Projected:
                    var epsg = GetKey(keys, ProjectedCSTypeGeoKey) ?? 0;
                    if (epsg > Wgs84UtmNorth && epsg <= Wgs84UtmNorth + 60)
                    {
                        UtmZone = epsg - Wgs84UtmNorth;
                        IsUtmNorth = true;
                    }
                    else if (epsg > Wgs84UtmSouth && epsg <= Wgs84UtmSouth + 60)
                    {
                        UtmZone = epsg - Wgs84UtmSouth;
                        IsUtmNorth = false;
                    }
                    else return false;
                    ProjectionType = ProjectionTypes.Utm;
                    break;
                case ModelTypes.Geographic:
                    ProjectionType = ProjectionTypes.Naive;
                    break;
                default:
                    return false;
            }

            ImageWidth = (ushort)frame.PixelWidth;
            ImageHeight = (ushort)frame.PixelHeight;
            frame.Freeze();
            BitmapSource = frame;
            return true;
        }

        /// <summary>Georeference for a UTM image whose top left corner is the bounds' north-west corner.</summary>
        public BitmapMetadata CreateUtmBitmapMetadata(GeoBounds bounds)
        {
            var northWest = bounds.NorthWest;
            Geomodel = ModelTypes.Projected;
            ProjectionType = ProjectionTypes.Utm;
            UtmZone = bounds.UtmZone != 0 ? bounds.UtmZone : northWest.Zone;
            IsUtmNorth = bounds.North >= 0;
            Left = northWest.Easting;
            Top = northWest.Northing;
            var epsg = (ushort)((IsUtmNorth ? Wgs84UtmNorth : Wgs84UtmSouth) + UtmZone);
            return CreateMetadata(ProjectedCSTypeGeoKey, epsg);
        }

        /// <summary>Georeference for a WGS84 image spanning the bounds; the pixel size is in degrees.</summary>
        public BitmapMetadata CreateGeoReferencedBitmapMetadata(GeoBounds bounds)
        {
            Geomodel = ModelTypes.Geographic;
            ProjectionType = ProjectionTypes.Naive;
            Left = bounds.West;
            Top = bounds.North;
            if (ImageWidth > 0) DXScale = (bounds.East - bounds.West) / ImageWidth;
            if (ImageHeight > 0) DYScale = (bounds.North - bounds.South) / ImageHeight;
            return CreateMetadata(GeographicTypeGeoKey, Wgs84);
        }

        private BitmapMetadata CreateMetadata(ushort crsKey, ushort crsValue)
        {
            var meta = new BitmapMetadata("tiff");
            meta.SetQuery(PixelScaleQuery, new[] { DXScale, DYScale, 0.0 });
            meta.SetQuery(TiepointQuery, new[] { 0.0, 0.0, 0.0, Left, Top, 0.0 });
            meta.SetQuery(GeoKeyQuery, new ushort[]
            {
                1, 1, 0, 3, // directory version, revision, minor revision, key count
                GTModelTypeGeoKey, 0, 1, (ushort)Geomodel,
                GTRasterTypeGeoKey, 0, 1, RasterPixelIsArea,
                crsKey, 0, 1, crsValue,
            });
            return meta;
        }

        /// <summary>
        /// Debug builds write the matrix as a grey UTM GeoTIFF under the temp folder, so the
        /// stages of a surface plot can be looked at; release builds skip the call.
        /// </summary>
        [Conditional("DEBUG")]
        public static void SaveToDebugTiff(string fileName, GeoMatrix geoMatrix)
        {
            if (geoMatrix?.Matrix == null || geoMatrix.Region == null) return;
            var values = geoMatrix.Matrix.Enumerate().Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            if (values.Count == 0) return;
            SaveToDebugTiff(fileName, geoMatrix.Region, geoMatrix.Matrix.Map(v => (float)v), values.Max(), values.Min());
        }

        [Conditional("DEBUG")]
        public static void SaveToDebugTiff(string fileName, GeoBounds region, Matrix<float> matrix, double maxZ, double minZ)
        {
            if (matrix == null || region == null || matrix.RowCount == 0 || matrix.ColumnCount == 0) return;
            try
            {
                int width = matrix.ColumnCount, height = matrix.RowCount;
                var range = maxZ - minZ;
                var pixels = new ushort[width * height];
                for (var row = 0; row < height; row++)
                for (var col = 0; col < width; col++)
                {
                    var z = matrix[row, col];
                    // Row 0 of a geo matrix is its southern edge, while row 0 of an image is its top.
                    pixels[(height - 1 - row) * width + col] = float.IsNaN(z) || range == 0
                        ? (ushort)0
                        : (ushort)Math.Clamp((z - minZ) / range * ushort.MaxValue, 0, ushort.MaxValue);
                }

                var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray16, null, pixels, width * 2);
                var geoTiff = new GeoTiff
                {
                    ImageWidth = (ushort)width,
                    ImageHeight = (ushort)height,
                    DXScale = region.UtmWidth / width,
                    DYScale = region.UtmHeight / height,
                };
                var encoder = new TiffBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image, null, geoTiff.CreateUtmBitmapMetadata(region), null));
                var folder = Path.Combine(Path.GetTempPath(), "BOB", "DebugTiff");
                Directory.CreateDirectory(folder);
                using var stream = File.Create(Path.Combine(folder, fileName));
                encoder.Save(stream);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"SaveToDebugTiff({fileName}) failed: {e.Message}");
            }
        }

        private static int? GetKey(ushort[] keys, ushort keyId)
        {
            // After the 4-number header each key is (id, tag location, count, value); location 0
            // means the value is held inline.
            for (var i = 4; i + 3 < keys.Length; i += 4)
                if (keys[i] == keyId && keys[i + 1] == 0)
                    return keys[i + 3];
            return null;
        }

        private static double[] ToDoubles(object value) => value switch
        {
            double[] d => d,
            float[] f => f.Select(x => (double)x).ToArray(),
            _ => null,
        };

        private static ushort[] ToUShorts(object value) => value switch
        {
            ushort[] u => u,
            short[] s => s.Select(x => (ushort)x).ToArray(),
            uint[] ui => ui.Select(x => (ushort)x).ToArray(),
            _ => null,
        };
    }
}
