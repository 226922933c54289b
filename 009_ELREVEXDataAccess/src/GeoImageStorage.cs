/*
 * Stores and reads GeoImage rows through the BOBDbContext resolved from the shared Container, with
 * image metadata, optional pixel bytes and cached analysis matrices. Create and both Update
 * overloads share SetProperties, so a new row and a replaced row get the same field mapping.
 * UpdateSourceData writes the cached matrices onto an existing row in two forms: the GeoMatrix as
 * JSON and its numeric matrix as a rows/cols/column-major wrapper. The ReadGeoImageCachedData
 * overloads undo this through GeoImageToCachedDataVO, LoadGeoMatrix and LoadMatrix. Most members
 * catch exceptions, log them and return InvalidId, false, null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using MathNet.Numerics.LinearAlgebra;
using ELREVEX.Infrastructure.Geodesy;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Unity;

namespace ELREVEX.DataAccess
{
    public class GeoImageStorage : StorageBase
    {
        public GeoImageStorage(Unity.IUnityContainer container)
            :base(container)
        {
        }

        public static int Create
        (
            string imgType, 
            string imgName, 
            Series series,
            GeoBounds bounds,
            double scaleX = 1.0,
            double scaleY = 1.0,
            byte[] pixels = null,
            ProjectionTypes projection = ProjectionTypes.None,
            string encoding = "png",
            string exportOptions = "",
            string paletteXml = ""
        )
        {
            // The series is looked up in the database so that only an Id that exists there is
            // stored; a null series, or one with no matching row, leaves SeriesId null.
            var bobDb = Container.Resolve<BOBDbContext>();
            var s = bobDb.Series.FirstOrDefault(s => series != null && s.Id == series.Id);
            // A null image type falls back to the name of the Background type; SetProperties never
            // touches ImageType, so this is the only place it is set.
            var gi = new GeoImage() { ImageType = imgType ?? GeoImageTypes.Background.Name };
            SetProperties(imgName, pixels, bounds, scaleX, scaleY, projection, encoding, exportOptions, paletteXml, s?.Id, gi);
            try
            {
                bobDb.GeoImage.Add(gi);
                // The result is the number of rows written; gi.Id is read after SaveChanges, and
                // if nothing was written the method falls through to Utils.InvalidId.
                var result = bobDb.SaveChanges();

                if (result > 0)
                {
                    return gi.Id;
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return Utils.InvalidId;
        }

        /// <summary>
        /// Replaces every field that SetProperties maps, not just the changed ones, so a null
        /// pixels argument clears the stored image data; the series Id is taken as given, without
        /// the existence check Create makes.
        /// </summary>
        public static bool Update
        (
             int id,
             string imgName,
             Series series, 
             byte[] pixels, 
             GeoBounds bounds, 
             double scaleX, 
             double scaleY, 
             ProjectionTypes projection = ProjectionTypes.None, 
             string encoding = "png", 
             string exportOptions = "",
             string paletteXml = ""
        )
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            var gi = dbContext.GeoImage.FirstOrDefault(i => i.Id == id);

            if (gi == null)
                return false;

            SetProperties(imgName, pixels, bounds, scaleX, scaleY, projection, encoding, exportOptions, paletteXml, series?.Id, gi);

            try
            {
                var rowsAffected = dbContext.SaveChanges();
                // EF Core issues no UPDATE when every property already matches the loaded values,
                // so saving identical data returns false even though the row exists.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Copies the arguments onto the entity, tracked or new; the caller's SaveChanges persists
        /// them.
        /// </summary>
        private static void SetProperties(
            string imgName, byte[] pixels, GeoBounds bounds, double scaleX, double scaleY, ProjectionTypes projection, string encoding, string exportOptions, string paletteXml, int? seriesId, GeoImage gi)
        {
            gi.ImageName = imgName;
            gi.ImageData = pixels;
            // Bounds that fail IsValid are stored as all-zero edges instead of their own values.
            if (bounds.IsValid())
            {
                gi.North = bounds.North;
                gi.West = bounds.West;
                gi.South = bounds.South;
                gi.East = bounds.East;
            }
            else
            {
                gi.North = 0.0;
                gi.West = 0.0;
                gi.South = 0.0;
                gi.East = 0.0;
            }
            // The UTM zone is copied even when the bounds are invalid.
            gi.UtmZone = bounds.UtmZone;
            gi.ScaleX = scaleX;
            gi.ScaleY = scaleY;
            // The projection is kept as the enum name, which GeoImageToCachedDataVO parses back
            // with Enum.TryParse.
            gi.Projection = projection.ToString();
            gi.Encoding = encoding;
            gi.ExportOptions = exportOptions;
            gi.Palette = paletteXml;
            gi.SeriesId = seriesId;
        }

        /// <summary>
        /// Renames an image without touching any other column; returns false when the Id is
        /// unknown, when the name is unchanged (no rows affected) or when saving fails.
        /// </summary>
        public static bool Update(int imageId, string imageName)
        {
            var bobDbContext = Container.Resolve<BOBDbContext>();
            var gi = bobDbContext.GeoImage.FirstOrDefault(i => i.Id == imageId);
            if (gi == null)
            {
                return false;
            }

            try
            {
                gi.ImageName = imageName;
                var rowsAffected = bobDbContext.SaveChanges();
                return rowsAffected > 0;
            }
            catch(Exception ex)
            {
                LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Writes the cached analysis matrices onto an existing row without loading it first; each
        /// non-null GeoMatrix is stored twice, as JSON metadata and as binary numeric data.
        /// </summary>
        public static bool UpdateSourceData(int id, GeoMatrix sourceData, GeoMatrix refinedData, GeoMatrix gradientX, GeoMatrix gradientY, Matrix<float> mask)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                // A stub carrying only the key is attached as unchanged, so only properties set or
                // flagged afterwards go into the UPDATE.
                var gi = new GeoImage() { Id = id };
                dbContext.GeoImage.Attach(gi);
                if (sourceData != null)
                {
                    gi.SourceData = JsonSerializer.Serialize(sourceData);
                    gi.SourceDataBin = ConvertToByteArray(sourceData.Matrix);
                }
                if (refinedData != null)
                {
                    gi.RefinedData = JsonSerializer.Serialize(refinedData);
                    gi.RefinedDataBin = ConvertToByteArray(refinedData.Matrix);
                }
                if (gradientX != null)
                {
                    gi.GradientX = JsonSerializer.Serialize(gradientX);
                    gi.GradientXBin = ConvertToByteArray(gradientX.Matrix);
                }
                if (gradientY != null)
                {
                    gi.GradientY = JsonSerializer.Serialize(gradientY);
                    gi.GradientYBin = ConvertToByteArray(gradientY.Matrix);
                }
                if (mask != null)
                {
                    gi.MaskBin = ConvertToByteArray(mask);
                }

                // All five binary columns are flagged, so each is included in the UPDATE whatever
                // its value; for an argument that was null the stub's value is null.
                dbContext.Entry(gi).Property(i => i.SourceDataBin).IsModified = true;
                dbContext.Entry(gi).Property(i => i.RefinedDataBin).IsModified = true;
                dbContext.Entry(gi).Property(i => i.GradientXBin).IsModified = true;
                dbContext.Entry(gi).Property(i => i.GradientYBin).IsModified = true;
                dbContext.Entry(gi).Property(i => i.MaskBin).IsModified = true;

                dbContext.SaveChanges();
                // Returns true without checking how many rows SaveChanges reported.
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// The mapping method runs on the client for the final projection, so the whole row, binary
        /// columns included, is loaded; no match yields null, and exceptions are not caught here.
        /// </summary>
        public static GeoImageCachedDataVO ReadGeoImageCachedData(int imageId)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            return dbContext.GeoImage
                .Where(gi => gi.Id == imageId)
                .Select(gi =>GeoImageToCachedDataVO(gi)).FirstOrDefault();
        }

        public static IEnumerable<GeoImageCachedDataVO> ReadGeoImageCachedData()
        {
            var dbContext = Container.Resolve<BOBDbContext>();

            // Only rows with non-empty source data are returned; refined data may still be absent
            // on those rows.
            IQueryable<GeoImage> iQueryable = dbContext.GeoImage
                                           .Where(gi => gi.SourceDataBin != null && gi.SourceDataBin.Length > 0);

            return iQueryable.Select(gi => GeoImageToCachedDataVO(gi)).ToList();
        }

        public static IEnumerable<GeoImageCachedDataVO> ReadGeoImageCachedData(string imageType)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            return dbContext.GeoImage
                .Where(gi => gi.ImageType == imageType && gi.SourceDataBin != null && gi.SourceDataBin.Length > 0)
                .Select(gi => GeoImageToCachedDataVO(gi)).ToList();
        }

        /// <summary>
        /// Instance method, unlike the rest, and it writes exceptions to the console rather than
        /// LogException; it returns null when no row of the type exists or the first row has no
        /// zone.
        /// </summary>
        public int? ReadFirstUtmZone(string imageType = "Background")
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                return dbContext.GeoImage.Where(gr => gr.ImageType == imageType).Select(gi => gi.UtmZone).FirstOrDefault();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }

            return null;
        }

        public static GeoImage ReadGeoImage(int imageId)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                return dbContext.GeoImage.FirstOrDefault(gi => gi.Id == imageId);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public static List<GeoImage> ReadGeoImages()
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                return dbContext.GeoImage.ToList();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return new List<GeoImage>();
        }

        public static List<GeoImage> ReadGeoImages(string imagetype, bool includeCachedData = false)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                // Filtering happens in the database before the optional projection is added.
                var iQueryable = dbContext.GeoImage.Where(x => x.ImageType == imagetype); 
                if (!includeCachedData)
                {
                    // Without cached data the projection leaves out the JSON and binary matrix,
                    // gradient and mask columns, so they are not fetched and keep their defaults
                    // on the returned objects; pixel bytes are still included.
                    iQueryable = iQueryable.Select(gi =>
                    new GeoImage()
                    {
                        Id = gi.Id,
                        ImageName = gi.ImageName,
                        ImageType = gi.ImageType,
                        ImageData = gi.ImageData,   
                        SeriesId = gi.SeriesId,
                        North = gi.North,
                        South = gi.South,
                        East = gi.East,
                        West = gi.West,
                        Projection = gi.Projection,
                        ScaleX = gi.ScaleX,
                        ScaleY = gi.ScaleY,
                        Encoding = gi.Encoding,
                        ExportOptions = gi.ExportOptions,
                        UtmZone = gi.UtmZone,
                        Created = gi.Created,
                        Palette = gi.Palette
                    });
                }

                return iQueryable.ToList();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return new List<GeoImage>();
        }

        public static bool DeleteAll(string imageType)
        {
            var dbContext = Container.Resolve<BOBDbContext>();
            try
            {
                // ExecuteDelete runs one DELETE in the database without loading or tracking rows,
                // and true is returned even when no row matched.
                dbContext.GeoImage.Where(gi => gi.ImageType == imageType).ExecuteDelete();
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public static bool DeleteImage(int imageId)
        {
            var dbContext = Container.Resolve<BOBDbContext>();

            // Deletes through a key-only stub instead of a query; if no row has this Id, EF Core
            // reports a concurrency failure on SaveChanges, which is logged and yields false.
            var geoImage = new GeoImage() { Id = imageId };
            try
            {
                dbContext.Entry(geoImage).State = EntityState.Deleted ;
                dbContext.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        private static GeoImageCachedDataVO GeoImageToCachedDataVO(GeoImage gi)
        {
            if (gi == null)
                return null;
            var bounds = new GeoBounds(gi.North, gi.West, gi.South, gi.East);
            // A missing or zero stored zone is replaced by the zone of the bounds' north-west
            // corner.
            bounds.UtmZone = (gi.UtmZone == null || gi.UtmZone == 0 )? bounds.NorthWest.Zone :  (int)gi.UtmZone;
            // An unparseable projection name becomes the enum's default value instead of throwing.
            if (!Enum.TryParse<ProjectionTypes>(gi.Projection, out ProjectionTypes projectionType))
            {
                projectionType = default;
            }
            var geoImageCachedData = new GeoImageCachedDataVO()
            {
                Id = gi.Id,
                ImageType = GeoImageType.GetByName(gi.ImageType),
                Mask = LoadMatrix(gi.MaskBin),
                Bounds = bounds,
                ProjectionType = projectionType,
                ScaleX = gi.ScaleX,
                ScaleY = gi.ScaleY,
                CreatedTime = gi.Created,
                ExportOptions = SurfacePlotArgs.FromXml(gi.ExportOptions)
            };
            // Source and refined data need both the JSON metadata and the binary matrix; if either
            // is missing the property is left unset, and gradients are never loaded into the
            // result.
            if (gi.SourceData != null && gi.SourceDataBin != null)
            {
                var geoMatrix = JsonSerializer.Deserialize<GeoMatrix>(gi.SourceData);
                geoImageCachedData.SourceData = LoadGeoMatrix(geoMatrix, gi.SourceDataBin);
            }
            if (gi.RefinedData != null && gi.RefinedDataBin != null)
            {
                var geoMatrix = JsonSerializer.Deserialize<GeoMatrix>(gi.RefinedData);
                geoImageCachedData.RefinedData = LoadGeoMatrix(geoMatrix, gi.RefinedDataBin);
            }
            return geoImageCachedData;
        }

        /// <summary>
        /// Packs the matrix as row count, column count and column-major values, which BinaryData
        /// serializes as JSON bytes; for example [[1,2,3],[4,5,6]] is stored as Rows 2, Cols 3,
        /// Data [1,4,2,5,3,6].
        /// </summary>
        private static byte[] ConvertToByteArray(MathNet.Numerics.LinearAlgebra.Matrix<double> doubleMtx)
        {
            MatrixWrapper<double> srcMtxBin = new MatrixWrapper<double>()
            {
                Rows = doubleMtx.RowCount,
                Cols = doubleMtx.ColumnCount,
                Data = doubleMtx.ToColumnMajorArray()
            };

            return new BinaryData(srcMtxBin).ToArray();
        }

        /// <summary>
        /// Same layout as the double overload, used for the mask, which LoadMatrix reads back as
        /// floats.
        /// </summary>
        private static byte[] ConvertToByteArray(MathNet.Numerics.LinearAlgebra.Matrix<float> floatMtx)
        {
            MatrixWrapper<float> srcMtxBin = new MatrixWrapper<float>()
            {
                Rows = floatMtx.RowCount,
                Cols = floatMtx.ColumnCount,
                Data = floatMtx.ToColumnMajorArray()
            };

            return new BinaryData(srcMtxBin).ToArray();
        }

        /// <summary>
        /// Rebuilds the numeric matrix from the wrapper bytes and sets it on the deserialized
        /// GeoMatrix passed in, which is then returned; unreadable bytes give null, so a damaged
        /// cache silently looks like no cache.
        /// </summary>
        private static GeoMatrix LoadGeoMatrix(GeoMatrix geoMatrix, byte[] mtxWrapperBytes) 
        {
            if (mtxWrapperBytes == null) 
                return null;

            try
            {
                var srcMtxBin = new BinaryData(mtxWrapperBytes).ToObjectFromJson<MatrixWrapper<double>>();

                var rowCount = srcMtxBin.Rows;
                var colCount = srcMtxBin.Cols;
                // Dense with a storage array reads it in column-major order, which matches
                // ToColumnMajorArray in ConvertToByteArray, so the round trip keeps each element
                // in place.
                var matrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(rowCount, colCount, srcMtxBin.Data);
                geoMatrix.Matrix = matrix;

                return geoMatrix;
            }
            catch (Exception ex) 
            {
                return null; 
            }
            
        }

        /// <summary>
        /// Float counterpart used for the mask; null bytes or bytes that fail to parse give null.
        /// </summary>
        private static MathNet.Numerics.LinearAlgebra.Matrix<float> LoadMatrix(byte[] mtxWrapperBytes)
        {
            if (mtxWrapperBytes == null)
                return null;

            try
            {
                var srcMtxBin = new BinaryData(mtxWrapperBytes).ToObjectFromJson<MatrixWrapper<float>>();

                var rowCount = srcMtxBin.Rows;
                var colCount = srcMtxBin.Cols;
                return MathNet.Numerics.LinearAlgebra.Matrix<float>.Build.Dense(rowCount, colCount, srcMtxBin.Data);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
