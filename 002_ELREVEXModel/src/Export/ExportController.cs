/*
 * Exports survey logs, stored geo-image grids, rendered images and survey objects to files,
 * passing the work to injected collaborators or to classes resolved from the Unity container at
 * call time. Grid exports read cached image data from GeoImageStorage and pair each grid value
 * with a mask matrix, where a zero hides the cell. They write either comma-separated XYZ text or a
 * GXF text grid, whose header comes from CreateAsegHeaderUtm and whose hidden cells hold
 * AsegDummyValue. The grid writers take an IProgress and a CancellationToken and throw
 * OperationCanceledException on cancel. ExportImageData by type or by id lets that exception
 * through, and the argument-object entry points catch it and report Cancelled. Most public methods
 * show other failures to the user through User.Tell or a message box rather than throwing them.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using Errors = ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using ELREVEX.Model.Export.Survey;
using MathNet.Numerics.LinearAlgebra;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using ELREVEX.DataAccess;

namespace ELREVEX.Model.Export
{
    /// <summary>
    /// Takes its collaborators through the constructor and keeps them in get-only properties.
    /// Several exporters are instead resolved from Container inside the methods, so each of those
    /// calls uses whatever the container returns at that moment.
    /// </summary>
    public class ExportController : IExportController
    {
        /// <summary>
        /// This placeholder replaces every masked, NaN or negative-infinity cell, and it is also
        /// written under #DUMMY in every header here. Cells and header agree only because both read
        /// this one field. It is a mutable static, so changing it affects every later export.
        /// </summary>
        public static string AsegDummyValue = "-999999";

        public IUnityContainer Container { get; }
        public IEventAggregator EventAggregator { get; }
        public ISurvey Survey { get; }
        public IMag Mag { get; }
        public IBaseStation BaseStation { get; }
        public IGPS Gps { get; }
        public ITargetExporter TargetExporter { get; }
        public ISurveyLineExporter SurveyLineExporter { get; }
        public IGuideLine GuideLine { get; }
        public IUtmConvert UtmConvert { get; }

        /// <summary>
        /// Stores each dependency exactly as given; none of them is checked for null here.
        /// </summary>
        public ExportController(IUnityContainer container, IEventAggregator eventAggregator, ISurvey survey, IMag mag, IBaseStation baseStation, IGPS gps, 
                                ITargetExporter targetExporter, ISurveyLineExporter surveyLineExporter, IGuideLine guideLine, IUtmConvert utmConvert)
        {
            Container = container;
            EventAggregator = eventAggregator;
            Survey = survey;
            Mag = mag;
            BaseStation = baseStation;
            Gps = gps;
            TargetExporter = targetExporter;
            SurveyLineExporter = surveyLineExporter;
            GuideLine = guideLine;

            UtmConvert = utmConvert;
        }

        /// <summary>
        /// Runs the survey log export on a thread-pool task and returns at once without awaiting
        /// it. The base-station flag is copied into the options on the calling thread before the
        /// task starts, so the export sees the state at the moment of the call.
        /// </summary>
        public void ExportLog(object param)
        {
            var options = param as SurveyExportOptions;
            if (options != null)
            {
                options.IsBaseStationCorrectionApplied = BaseStation.IsBaseStationDataApplied;
            }
            Task.Run(() =>
            {
                // A param that is null or not a SurveyExportOptions is reported from inside the
                // task rather than thrown, so the caller never gets an error back.
                if (options == null)
                {
                    User.Tell("Export options are not valid.", Errors.MessageTypes.Error);
                    return;
                }
                Container.Resolve<SurveyExportController>().Export(options);
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike ExportLog, using a freshly resolved
        /// SurveyExportController.
        /// </summary>
        public void ExportSurfacePlotInput(ExportSurfacePlotArgs exportArgs)
        {
            Container.Resolve<SurveyExportController>().ExportForSurfacePlot(exportArgs);
        }

        /// <summary>
        /// Exports every type in GeoImageTypes.WithData into one folder. ExportImageData catches
        /// non-cancel errors itself, so a failure in one type ends only that type's loop and the
        /// next type still runs. Only cancellation escapes, and it stops the whole run here with a
        /// Cancelled report.
        /// </summary>
        public void ExportAllImageData(GeoImageBulkExportArgs args)
        {
            try
            {
                foreach (var gi in GeoImageTypes.WithData)
                {
                    ExportImageData(gi.Name, args.FolderPath, args.Progress, args.CancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                args.Progress.Report(new ProgressReportArgs { Cancelled = true });
            }
        }

        /// <summary>
        /// Export all image data of type
        /// </summary>
        /// <param name="args"></param>
        public void ExportImageDataByType(GeoImageBulkExportArgs args)
        {
            try
            {
                // Same handling as ExportAllImageData, but only for the single type named in
                // args.ImageType.
                ExportImageData(args.ImageType, args.FolderPath, args.Progress, args.CancellationToken);
            }
            catch (OperationCanceledException)
            {
                args.Progress.Report(new ProgressReportArgs { Cancelled = true });
            }
        }
        
        /// <summary>
        /// Writes each cached image of the given type to filePath\{ImageType}{Id}.gxf, so filePath
        /// is a folder here. Because the name ends in .gxf, ExportImageSourceData always picks the
        /// GXF writer. Example: three images give the messages "Saved 1 of 3 grids" through "Saved
        /// 3 of 3 grids".
        /// </summary>
        public void ExportImageData(string imageType, string filePath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            try
            {
                var imageVOs = GeoImageStorage.ReadGeoImageCachedData(imageType);

                var count = imageVOs.Count();
                var imageNum = 0;

                foreach (var vo in imageVOs)
                {
                    string fileName = $"{vo.ImageType}{vo.Id}.gxf";
                    string gridFilePath = Path.Combine(filePath, fileName);
                    ExportImageSourceData(gridFilePath, vo, progress, cancellationToken);
                    imageNum += 1;
                    progress.Report(new ProgressReportArgs { Message = $"Saved {imageNum} of {count} grids" });
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Any error other than cancellation ends the loop for this type, tells the user
                // and sends Cancel. OperationCanceledException passes the filter, so the caller
                // reports it.
                User.Tell("An exception occurred when exporting surface plot data.");
                progress.Report(ProgressReportArgs.Cancel);
            }
        }

        /// <summary>
        /// Completed is reported whenever the inner call returns normally. That includes the paths
        /// where the inner call handled an error itself or the user answered No, because those
        /// paths return instead of throwing.
        /// </summary>
        public void ExportImageData(GeoImageExportArgs args)
        {
            try
            {
                ExportImageData(args.ImageId, args.FilePath, args.Progress, args.CancellationToken);
                args.Progress.Report(new ProgressReportArgs { Completed = true });
            }
            catch (OperationCanceledException)
            {
                args.Progress.Report(new ProgressReportArgs { Cancelled = true });
            }
        }

        /// <summary>
        /// Loads one cached image by id and checks that it still has source data and export
        /// options. It warns if GPS or mag data changed after the image was created, then writes
        /// the file; the extension of filePath decides between XYZ and GXF inside
        /// ExportImageSourceData. Progress reads 10% while loading and 50% once loaded, then the
        /// writer reports per row.
        /// </summary>
        public void ExportImageData(int imageId, string filePath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Message = "Loading source data...", Percent = 10 });

                string warning = "Warning: Exported data may not match image.";

                var imageCachedDataVo = GeoImageStorage.ReadGeoImageCachedData(imageId);
                if (imageCachedDataVo == null)
                {
                    throw new Exception("Geo-Image not found.");
                }

                // An image saved without SourceData or ExportOptions cannot be exported: the user
                // is told, progress is marked Cancelled and the method returns without throwing.
                // ExportImageSourceData repeats this check but throws instead.
                if (imageCachedDataVo.SourceData == null || imageCachedDataVo.ExportOptions == null)
                {
                    User.ShowMessageBox("Cannot export data from older versions of BAM.\r\nBut you can make a new plot in the same area and export that.", "Cannot export data");
                    progress.Report(new ProgressReportArgs { Description = "Cannot export data from older versions of BAM.", Cancelled = true });
                    return;
                }

                progress.Report(new ProgressReportArgs { Message = "Source data loaded...", Percent = 50 });

                // If GPS data was modified after the image's CreatedTime, the stored grid may not
                // match current positions, so the user must confirm. Choosing No ends with a
                // Cancelled report and no file.
                if (HasGpsReadingsChanged(imageCachedDataVo.CreatedTime))
                {
                    var result = User.ShowMessageBox("Geo positions changed since image was created.\r\nLayback may have changed\r\nContinue?", warning, MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.No)
                    {
                        progress.Report(new ProgressReportArgs { Message = "Current survey data is not consistent with stored image.", Cancelled = true });
                        return;
                    }
                }

                // Same check against the last modified time of the mag reading storage, which is
                // resolved from the container on each call.
                if (HasNewMagReadings(imageCachedDataVo.CreatedTime))
                {
                    var result = User.ShowMessageBox("Mag readings have changed since image was created.\r\nBase station correction may have changed.\r\nContinue?", warning, MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.No)
                    {
                        progress.Report(new ProgressReportArgs { Description = "Current survey data is not consistent with stored image.", Cancelled = true });
                        return;
                    }
                }

                // Cancellation is checked again here because the message boxes above can wait on
                // the user for any length of time.
                cancellationToken.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Message = "Exporting data..." });

                ExportImageSourceData(filePath, imageCachedDataVo, progress, cancellationToken);

                User.Tell("Saved image data as .gxf file", Errors.MessageTypes.Confirmation);
                progress.Report(new ProgressReportArgs { Message = "Saved image data as .gxf file" });
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Unlike the by-type overload, this message includes the exception text.
                User.Tell("An exception occurred when exporting surface plot data." + "\n" + ex.Message, Errors.MessageTypes.Error);
                progress.Report(ProgressReportArgs.Cancel);
            }
        }

        /// <summary>
        /// Returns true when a base-station batch was hidden after since, or when the last change
        /// is later than since. With no recorded change (null), only the hidden-batch time decides.
        /// Example: since 10:00, last hidden 09:00, last change 10:05 → true.
        /// </summary>
        private bool HasBaseStationChanged(DateTime since)
        {
            var lastBatchDeleted = BaseStationReadingStorage.GetTimeOfLastBatchHidden();
            if (lastBatchDeleted > since)
            {
                return true;
            }

            var lastChanged = BaseStationReadingStorage.GetTimeOfLastChange();
            if (lastChanged == null)
            {
                return false;
            }
            return lastChanged > since;
        }

        /// <summary>
        /// A modification at exactly since counts as unchanged, because the test is strictly
        /// greater.
        /// </summary>
        private bool HasNewMagReadings(DateTime since)
        {
            return Container.Resolve<IMagReadingStorage>().GetLastModifiedTime() > since;
        }

        private bool HasGpsReadingsChanged(DateTime since)
        {
            return GPSStorage.GetLastModifiedTime() > since;
        }

        /// <summary>
        /// Export the masked source data for the image
        /// </summary>
        /// <param name="filePath">full export file path</param>
        /// <param name="imageCachedDataVo">image containing soure data</param>
        /// <param name="progress">Progress reporter</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private void ExportImageSourceData(string filePath, GeoImageCachedDataVO imageCachedDataVo, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            // Cancellation is checked before any dialog is shown or any file is opened.
            cancellationToken.ThrowIfCancellationRequested();

            // This path throws OperationCanceledException. In the bulk exports, an image without
            // source data therefore ends the whole run as a cancellation rather than being
            // skipped.
            if (imageCachedDataVo.SourceData == null || imageCachedDataVo.ExportOptions == null)
            {
                User.ShowMessageBox("Cannot export data from older versions of BAM.\r\nBut you can make a new plot in the same area and export that.", "Cannot export data");
                throw new OperationCanceledException("No source data to export.");
            }

            // The cast requires ExportOptions to be a SurfacePlotArgs and throws
            // InvalidCastException otherwise. The mask is built from the result of
            // SurfacePlotArgs.Copy, not from the stored options object.
            var options = SurfacePlotArgs.Copy((SurfacePlotArgs)imageCachedDataVo.ExportOptions);

            // A missing mask is rebuilt from SourceData and assigned back to imageCachedDataVo, so
            // the caller's object carries the mask afterwards.
            if (imageCachedDataVo.Mask == null)
            {
                progress.Report(new ProgressReportArgs { Message = "Recreating Mask data...", Percent = 60 });
                cancellationToken.ThrowIfCancellationRequested();
                imageCachedDataVo.Mask = Container.Resolve<SurfacePlot>().CreateMaskMatrix(imageCachedDataVo.SourceData, options);
            }

            // The comparison is exact and case-sensitive. "grid.gxf" goes to the GXF writer, while
            // "grid.GXF", "grid.txt" or a path without an extension all get comma-separated XYZ
            // text.
            if (Path.GetExtension(filePath) != ".gxf")
            {
                WriteMaskedXyzFile(imageCachedDataVo.SourceData, imageCachedDataVo.Mask, filePath, progress, cancellationToken);
            }
            else
            {
                WriteMaskedAsegFile(imageCachedDataVo.SourceData, imageCachedDataVo.Mask, filePath, progress, cancellationToken);
            }
        }

        /// <summary>
        /// Re-interpolates and masks every stored image whose type is in GeoImageTypes.WithData,
        /// writing each to args.FilePath\{ImageType}{Id}.gxf. The running image number is passed
        /// through ExportSourceData. Any exception, cancellation included, ends the whole run with
        /// a generic message and no final "Done" report.
        /// </summary>
        public void ExportAllSurfacePlotData(ExportSurfacePlotArgs args)
        {
            try
            {
                var imageVOs = GeoImageStorage.ReadGeoImageCachedData();

                // This count covers all stored images, not only the filtered ones, and it is the
                // denominator of every progress percent.
                var count = (double)imageVOs.Count();
                var imageNum = 0.0;

                foreach (var vo in imageVOs.Where(vo => GeoImageTypes.WithData.Contains(vo.ImageType)))
                {
                    imageNum = ExportSourceData(args, imageNum, vo, count);
                }

                args.Progress.Report(new ProgressEventArgs("Done", 100));
            }
            catch (Exception)
            {
                User.Tell("An exception occurred when exporting surface plot data.");
            }
        }

        /// <summary>
        /// Interpolate, mask and write the grid of one stored image
        /// </summary>
        /// <param name="args"></param>
        /// <param name="imageNum"></param>
        /// <param name="imageSourceDataVo"></param>
        /// <param name="imageCount"></param>
        private double ExportSourceData(ExportSurfacePlotArgs args, double imageNum, GeoImageCachedDataVO imageSourceDataVo, double imageCount)
        {
            // The incremented number is used in the messages and also returned, so the caller's
            // next call continues from it.
            imageNum += 1;
            string fileName = $"{imageSourceDataVo.ImageType}{imageSourceDataVo.Id}.gxf";
            string gridFilePath = Path.Combine(args.FilePath, fileName);

            // Canceller is set on the result of Copy, not on the stored ExportOptions object. The
            // grid is rebuilt from these options rather than taken from the stored SourceData.
            var options = SurfacePlotArgs.Copy((SurfacePlotArgs)imageSourceDataVo.ExportOptions);

            options.Canceller = args.Canceller;

            var surfacePlot = Container.Resolve<SurfacePlot>();

            // Each percent is scaled by this image's share of the run. For image 2 of 4 the
            // reports are 5, 25, 40 and 50; image 3 then starts at 7.5.
            args.Progress.Report(new ProgressEventArgs($"Interpolating grid #{imageNum}/{imageCount}", (imageNum / imageCount) * 10));

            GeoMatrix geoMatrix = surfacePlot.CreateSurfacePlotGeoMatrix(options);

            args.Progress.Report(new ProgressEventArgs($"Masking grid #{imageNum}/{imageCount}", (imageNum / imageCount) * 50));
            Matrix<float> maskMtx = surfacePlot.CreateMaskMatrix(geoMatrix, options);

            args.Progress.Report(new ProgressEventArgs($"Writing grid #{imageNum}/{imageCount}", (imageNum / imageCount) * 80));
            WriteMaskedAsegFile(geoMatrix, maskMtx, gridFilePath);
            args.Progress.Report(new ProgressEventArgs($"Done {imageCount} grid files", (imageNum / imageCount) * 100));

            return imageNum;
        }

        /// <summary>
        /// Writes one "row,column,value" line per cell, using grid indexes rather than map
        /// coordinates. A cell becomes NaN when its mask entry is exactly zero or its value is NaN
        /// or negative infinity; otherwise it is written with three decimals. Example: cell (2,5)
        /// holding 41.25678 with mask 1 gives "2,5,41.257".
        /// </summary>
        private void WriteMaskedXyzFile(GeoMatrix geoMatrix, Matrix<float> maskMtx, string outPath)
        {
            // Open file and write contents.
            using (StreamWriter writer = new(outPath))
            {
                var sourceMtx = geoMatrix.Matrix;

                for (var i = 0; i < geoMatrix.RowCount; i++)
                {
                    for (var j = 0; j < geoMatrix.ColumnCount; j++)
                    {
                        var isMasked = maskMtx[i, j] == 0;
                        var sourceValue = sourceMtx[i, j];
                        string row = isMasked || double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? "NaN" : $"{sourceValue:F3}";
                        writer.WriteLine($"{i},{j},{row}");
                    }
                }

                // Clean up
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Writes the GXF header, then the grid rows starting at row 0, with values separated by
        /// single spaces. Each grid row is split across text lines so that no text line reaches 80
        /// characters, and every grid row ends with CRLF.
        /// </summary>
        private void WriteMaskedAsegFile(GeoMatrix geoMatrix, Matrix<float> maskMtx, string outPath)
        {
            using StreamWriter writer = new(outPath);
            writer.Write(CreateAsegHeaderUtm(geoMatrix));
            var sourceMtx = geoMatrix.Matrix;

            int chars = 0;

            for (var i = 0; i < geoMatrix.RowCount; i++)
            {
                for (var j = 0; j < geoMatrix.ColumnCount; j++)
                {
                    var isMasked = maskMtx[i, j] == 0;
                    var sourceValue = sourceMtx[i, j];
                    string row = isMasked || double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? AsegDummyValue : $"{sourceValue:F3}";
                    // Every value after the first in a row carries a leading space. When a value
                    // wraps to a new text line, that space stays at the start of the new line.
                    if (j > 0)
                    {
                        row = " " + row;
                    }

                    // chars counts the text already on the line plus this value. If the sum
                    // reaches 80, the line is broken first and the count restarts at this value's
                    // length. Example: a first value of 8 characters followed by 9-character
                    // values (" 1234.567") reaches 71 after eight values. The ninth would make 80,
                    // so it starts a new line counted from 9.
                    chars += row.Length;
                    if (chars >= 80)
                    {
                        writer.Write("\r\n");
                        chars = row.Length;
                    }

                    writer.Write(row);
                }

                writer.Write("\r\n");
                chars = 0;
            }

            // Clean up
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// XYZ variant that writes map coordinates instead of indexes and reports progress. It
        /// shares the NaN rule of the three-argument overload.
        /// </summary>
        private void WriteMaskedXyzFile(GeoMatrix geoMatrix, Matrix<float> maskMtx, string outPath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(new ProgressReportArgs { Message = "Writing to file..." });

            // Open file and write contents.
            using (StreamWriter writer = new(outPath))
            {
                var sourceMtx = geoMatrix.Matrix;
                var lastReportTime = DateTime.UtcNow;
                for (var i = 0; i < geoMatrix.RowCount; i++)
                {
                    for (var j = 0; j < geoMatrix.ColumnCount; j++)
                    {
                        // The mask is read at twice the grid's row and column index, clamped to
                        // its last row or column, so a mask shorter than that still yields a valid
                        // index. Example: i = 7 with a 10-row mask reads mask row min(14, 9) = 9.
                        var maskRow = Math.Min(i * 2, maskMtx.RowCount - 1);
                        var maskCol = Math.Min(j * 2, maskMtx.ColumnCount - 1);
                        var isMasked = maskMtx[maskRow, maskCol] == 0;
                        var sourceValue = sourceMtx[i, j];
                        var row = isMasked || double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? "NaN" : $"{sourceValue:F3}";
                        // Coordinates start at MinX and MinY and grow by one step per column and
                        // row. Example: MinX 500000, XStep 10, j = 3 gives x = 500030.
                        var x = geoMatrix.MinX + j * geoMatrix.XStep;
                        var y = geoMatrix.MinY + i * geoMatrix.YStep;

                        writer.WriteLine($"{x},{y},{row}");
                    }

                    // Progress and cancellation are checked only at the end of a row, and only
                    // when more than two seconds have passed since the last report, so a cancel
                    // request takes effect at the next such row end. Percent is the share of rows
                    // started so far: row 50 of 200 reports 25.
                    if (lastReportTime.AgeInSeconds() > 2)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        progress.Report(new ProgressReportArgs { Percent = ((double)i / Math.Max((double)geoMatrix.RowCount, 1)) * 100 });
                        lastReportTime = DateTime.UtcNow;
                    }
                }
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// GXF counterpart of the progress-reporting XYZ writer. It uses the header, wrapping and
        /// dummy rules of the three-argument GXF writer, reads the mask at doubled indexes, and
        /// runs the same two-second progress and cancellation check after each grid row.
        /// </summary>
        private void WriteMaskedAsegFile(GeoMatrix geoMatrix, Matrix<float> maskMtx, string outPath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(new ProgressReportArgs { Message = "Writing to file..." });

            using StreamWriter writer = new(outPath);
            writer.Write(CreateAsegHeaderUtm(geoMatrix));
            var sourceMtx = geoMatrix.Matrix;

            int chars = 0;
            var lastReportTime = DateTime.UtcNow;
            for (var i = 0; i < geoMatrix.RowCount; i++)
            {
                for (var j = 0; j < geoMatrix.ColumnCount; j++)
                {
                    var maskRow = Math.Min(i * 2, maskMtx.RowCount - 1);
                    var maskCol = Math.Min(j * 2, maskMtx.ColumnCount - 1);
                    var isMasked = maskMtx[maskRow, maskCol] == 0;
                    var sourceValue = sourceMtx[i, j];

                    string row = isMasked || double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? AsegDummyValue : $"{sourceValue:F3}";
                    if (j > 0)
                    {
                        row = " " + row;
                    }

                    chars += row.Length;
                    if (chars >= 80)
                    {
                        writer.Write("\r\n");
                        chars = row.Length;
                    }

                    writer.Write(row);
                }

                writer.Write("\r\n");
                chars = 0;
                if (lastReportTime.AgeInSeconds() > 2)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    progress.Report(new ProgressReportArgs { Percent = ((double)i / Math.Max((double)geoMatrix.RowCount, 1)) * 100 });
                    lastReportTime = DateTime.UtcNow;
                }
            }
            // Clean up
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Create .gxf ascii grid file header
        /// See https://en.wikipedia.org/wiki/Geosoft_grid_file_format, http://resource.mineraldata.info/Geosoft-grid-format.pdf.
        /// As per https://gdal.org/drivers/raster/gxf.html the ordering of string and numeric header fields does not matter
        /// </summary>
        private string CreateAsegHeaderUtm(GeoMatrix imageData)
        {
            // The radius and eccentricity on the datum line labelled WGS 84 come from the default
            // ellipsoid.
            var ellipsoid = Ellipsoid.GetDefaultEllipsoid();
            // Zone and central meridian come from the north-west corner only, so a region that
            // crosses a zone boundary is described by its north-west zone.
            var meridian = UtmConvert.CentralMeridian(imageData.Region.NorthWest.Zone);
            // The sign of the zone number selects the false northing written at the end of the
            // Transverse Mercator line: zero for positive zones, 10000000 otherwise.
            int falseNorthing = imageData.Region.NorthWest.Zone > 0 ? 0 : 10000000;


            // The origin pairs the north-west easting with the south-east northing, giving the
            // west and south edges. Separations divide the region's UTM size by the cell count: a
            // 2000 m wide region with 400 points gives a point separation of 5. The text ends
            // after #GRID and its newline, so the writers append values directly.
            return $@"#TITLE
{imageData.Name}  
##UTMZONE
{imageData.Region.NorthWest.ZoneString} 
#XORIGIN
{imageData.Region.NorthWest.Easting:F3}
#YORIGIN
{imageData.Region.SouthEast.Northing:F3}
#ROWS
{imageData.RowCount}
#POINTS
{imageData.ColumnCount}
#RWSEPARATION
{imageData.Region.UtmHeight / imageData.RowCount}
#PTSEPARATION
{imageData.Region.UtmWidth / imageData.ColumnCount}
#MAP_PROJECTION
""WGS 84 / UTM zone {imageData.Region.NorthWest.ZoneString}""                                                       
""WGS 84"",{ellipsoid.EquatorialRadius},{ellipsoid.Eccentricity},0  
""Transverse Mercator"",0.0,{meridian},0.9996,500000,{falseNorthing}  

#SENSE
1
#DUMMY
{AsegDummyValue}
#ROTATION
0.000
#GRID
";
        }

        /// <summary>
        /// Writes the header and every matrix value without a mask; only NaN and negative infinity
        /// become the dummy value. Lines wrap under the same 80-character rule as the masked
        /// writers.
        /// </summary>
        private void WriteAsegFile(GeoMatrix geoMatrix, string outPath)
        {
            // Open file and write contents.
            using (StreamWriter writer = new StreamWriter(outPath))
            {
                writer.Write(CreateAsegHeaderUtm(geoMatrix));

                int chars = 0;

                for (var i = 0; i < geoMatrix.RowCount; i++)
                {
                    for (var j = 0; j < geoMatrix.ColumnCount; j++)
                    {
                        var sourceValue = geoMatrix.Matrix[i, j];
                        string row = double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? AsegDummyValue : $"{sourceValue:F3}";
                        if (j > 0)
                        {
                            row = " " + row;
                        }

                        chars += row.Length;
                        if (chars >= 80)
                        {
                            writer.Write("\r\n");
                            chars = row.Length;
                        }
                        writer.Write(row);
                    }

                    writer.Write("\r\n");
                    chars = 0;
                }
                // Clean up
                writer.Flush();
                writer.Close();
            }
        }
        
        /// <summary>
        /// Builds an AnalyticSignalCalculator from the GMT grid info of gridPath and loads the XYZ
        /// file at inPath into a matrix. It then builds a mask matrix from maskPath, with the
        /// search radius converted from meters to degrees. The values written come from that mask
        /// matrix; its NaN and negative-infinity cells become the dummy value.
        /// </summary>
        private void WriteMaskedAsegFile(GeoImageCachedDataVO sourceData, string gridPath, string maskPath, string inPath, string outPath)
        {
            var gridInfo = GMT.GetGridInfo(gridPath);
            var aSigCalc = new AnalyticSignalCalculator
            {
                InputFilePath = inPath,
                BlockIncY = gridInfo.YStep,
                BlockIncX = gridInfo.XStep,
                MinX = gridInfo.MinX,
                MinY = gridInfo.MinY,
                MaxX = gridInfo.MaxX,
                MaxY = gridInfo.MaxY,
                InputRows = gridInfo.RowCount,
                InputColumns = gridInfo.ColumnCount
            };
            var sourceMtx = aSigCalc.LoadXyzToMatrix(aSigCalc.InputFilePath, out _, out _);
            // ExportOptions must be a SurfacePlotArgs here. For any other type the as-cast yields
            // null and reading SearchRadius throws NullReferenceException.
            var searchRadiusDegrees = (sourceData.ExportOptions as SurfacePlotArgs).SearchRadius.MetersToDegrees();
            var maskMtx = aSigCalc.LoadXyzMaskToMatrix(maskPath, sourceMtx, searchRadiusDegrees);

            // Open file and write contents.
            using (StreamWriter writer = new StreamWriter(outPath))
            {
                writer.Write(CreateAsegHeader(sourceData, gridInfo));

                int chars = 0;
                int count = 0;

                for (var i = 0; i < sourceMtx.RowCount; i++)
                {
                    for (var j = 0; j < sourceMtx.ColumnCount; j++)
                    {
                        count += 1;
                        var sourceValue = maskMtx[i, j];
                        string row = double.IsNaN(sourceValue) || double.IsNegativeInfinity(sourceValue) ? AsegDummyValue : $"{sourceValue:F3}";
                        if (j > 0)
                        {
                            row = " " + row;
                        }

                        chars += row.Length;
                        if (chars >= 80)
                        {
                            writer.Write("\r\n");
                            chars = row.Length;
                        }

                        writer.Write(row);
                    }

                    writer.Write("\r\n");
                    chars = 0;
                }

                // Clean up
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Copies a tab-separated text file into GXF form. The third field of each line is parsed
        /// and written with three decimals, and a grid row is closed after every ColumnCount input
        /// lines, using the column count from the GMT grid info.
        /// </summary>
        private void WriteAsegFile(GeoImageCachedDataVO sourceData, string gridPath, string inPath, string outPath)
        {
            var gridInfo = GMT.GetGridInfo(gridPath);

            // Open file and write contents.
            using (StreamReader reader = new StreamReader(inPath))
            {
                using (StreamWriter writer = new StreamWriter(outPath))
                {
                    writer.Write(CreateAsegHeader(sourceData, gridInfo));

                    int chars = 0;
                    int total = 0;
                    while (!reader.EndOfStream)
                    {
                        total += 1;
                        var lineParts = reader.ReadLine().Split('\t');
                        // Lines with fewer than three fields write nothing but are still counted
                        // in total, which shifts where rows end. Example: with 4 columns, one
                        // leading short line makes the first row close after only 3 values. A line
                        // whose third field does not parse writes nothing but can still close a
                        // row.
                        if (lineParts.Length >= 3)
                        {
                            if (double.TryParse(lineParts[2], out double zValue))
                            {
                                // Here the space follows each value, whereas the other writers put
                                // it before; the line still breaks before reaching 80 characters.
                                var formatted = $"{zValue:F3} ";
                                chars += formatted.Length;
                                if (chars >= 80)
                                {
                                    writer.Write("\r\n");
                                    chars = formatted.Length;
                                }

                                writer.Write(formatted);
                            }

                            // Start a new line after every row
                            if (total % gridInfo.ColumnCount == 0)
                            {
                                writer.Write("\r\n");
                                chars = 0;
                            }
                        }
                    }

                    // Clean up
                    writer.Flush();
                    writer.Close();
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Same projection header layout as the GeoMatrix overload, but titled with the image type,
        /// taken from the image bounds and GMT grid info, and without a UTM zone field.
        /// </summary>
        private string CreateAsegHeaderUtm(GeoImageCachedDataVO imageData, GmtGridInfo gridInfo)
        {
            var ellipsoid = Ellipsoid.GetDefaultEllipsoid();
            var meridian = UtmConvert.CentralMeridian(imageData.Bounds.NorthWest.Zone);
            int falseNorthing = imageData.Bounds.NorthWest.Zone > 0 ? 0 : 1000000;

            return $@"#TITLE
{imageData.ImageType}  
#XORIGIN
{imageData.Bounds.NorthWest.Easting:F3}
#YORIGIN
{imageData.Bounds.SouthEast.Northing:F3}
#ROWS
{gridInfo.RowCount}
#POINTS
{gridInfo.ColumnCount}
#RWSEPARATION
{imageData.Bounds.UtmHeight / gridInfo.RowCount}
#PTSEPARATION
{imageData.Bounds.UtmWidth / gridInfo.ColumnCount}
#MAP_PROJECTION
""WGS 84 / UTM zone {imageData.Bounds.NorthWest.ZoneString}""                                                       
""WGS 84"",{ellipsoid.EquatorialRadius},{ellipsoid.Eccentricity},0  
""Transverse Mercator"",0.0,{meridian},0.9996,500000,{falseNorthing}  

#SENSE
1
#DUMMY
{AsegDummyValue}
#ROTATION
0.000
#GRID
";
        }

        /// <summary>
        /// Header without a projection block: the origin has one decimal, and the separations are
        /// the matrix steps at nine decimals.
        /// </summary>
        private string CreateAsegHeader(GeoMatrix imageData)
        {
            return $@"#TITLE
{imageData.Name}  
#UTMZONE
{imageData.Region.NorthWest.ZoneString}
#XORIGIN
{imageData.Region.NorthWest.Easting:F1}
#YORIGIN
{imageData.Region.SouthEast.Northing:F1}
#ROWS
{imageData.RowCount}
#POINTS
{imageData.ColumnCount}
#RWSEPARATION
{imageData.YStep:F9}
#PTSEPARATION
{imageData.XStep:F9}
#SENSE
1
#DUMMY
{AsegDummyValue}
#ROTATION
0.000
#GRID
";
        }

        /// <summary>
        /// Takes the origin from the west and south bounds at seven decimals and the separations
        /// from the GMT grid steps, with no projection block.
        /// </summary>
        private string CreateAsegHeader(GeoImageCachedDataVO imageData, GmtGridInfo gridInfo)
        {
            return $@"#TITLE
{imageData.ImageType}  
#XORIGIN
{imageData.Bounds.West:F7}
#YORIGIN
{imageData.Bounds.South:F7}
#ROWS
{gridInfo.RowCount}
#POINTS
{gridInfo.ColumnCount}
#RWSEPARATION
{gridInfo.YStep:F9}
#PTSEPARATION
{gridInfo.XStep:F9}
#SENSE
1
#DUMMY
{AsegDummyValue}
#ROTATION
0.000
#GRID
";
        }

        /// <summary>
        /// For each stored geo image of args.ImageType, loads a fresh model from the container,
        /// renders it to bytes in args.FileFormat and writes it to
        /// args.FilePath\{Type}{Id}.{format}. FileMode.Create overwrites an existing file. The
        /// first failure ends the loop and shows the path with the message.
        /// </summary>
        public void ExportSurfacePlotImage(ExportGeoImageArgs args)
        {
            var outPath = args.FilePath;
            // The enum member name becomes the file extension. For a value that is not a defined
            // member, Enum.GetName returns null, leaving the file name ending in a dot.
            string format = Enum.GetName(typeof(GeoImageFormats), args.FileFormat);
            try
            {
                var gis = GeoImageStorage.ReadGeoImages();
                foreach (var gi in gis.Where(gi => gi.ImageType == args.ImageType.Name))
                {
                    var imageModel = Container.Resolve<IGeoImageModel>();
                    imageModel.Load(gi, false);
                    if (imageModel == null)
                    {
                        continue;
                    }

                    string fileName = $"{imageModel.ImageType.Name}{imageModel.ImageId}.{format}";
                    using FileStream outStream = new(outPath + "\\" + fileName, FileMode.Create);

                    byte[] imageData = imageModel.ToByteArray(args.FileFormat);
                    outStream.Write(imageData, 0, imageData.Length);

                    outStream.Close();
                }
            }
            catch (Exception ex)
            {
                User.Tell($"Couldn't save file to {outPath}\n{ex.Message}");
            }
        }

        public void ExportVectorMagLog(object param)
        {
        }

        public void ExportVectorMagStatusLog(object param)
        {
        }

        /// <summary>
        /// Cancels through whichever ISurveyExporter the container resolves at this moment.
        /// </summary>
        public void CancelExportLog(object param)
        {
            Container.Resolve<ISurveyExporter>().Cancel();
        }

        /// <summary>
        /// Hands the lines and path to the injected exporter. Any failure is shown as an error,
        /// worded "lines" when more than one object was passed.
        /// </summary>
        public void ExportSurveyLines(ExportObjectsArgs<SurveyLineVO> args)
        {
            try
            {
                var lines = args.Objects;
                var filePath = args.FilePath;
                SurveyLineExporter.Export(lines, filePath);
            }
            catch (Exception ex)
            {
                User.Tell($"An error occurred while exporting survey line{(args.Objects.Count > 1 ? "s" : "")}. \n {ex.Message}", Errors.MessageTypes.Error);
            }
        }
        /// <summary>
        /// Only the file path and format are passed on; args.Objects is not given to the exporter.
        /// After a successful export, the folder holding the file is passed to AutoLaunch, and a
        /// failure is reported using AllMessages.
        /// </summary>
        public void ExportGuideLines(ExportObjectsArgs<GuideLineVO> args)
        {
            try
            {
                Container.Resolve<IGuideLineExporter>().Export(args.FilePath, args.Format);
                
                Path.GetDirectoryName(args.FilePath).AutoLaunch(true);
            }
            catch (Exception ex)
            {
                User.Tell($"An error occurred while exporting guidelines. \n {ex.AllMessages()}", Errors.MessageTypes.Error);
            }
        }

        /// <summary>
        /// Passes the whole args object to the resolved marker exporter, then hands the output
        /// folder to AutoLaunch as the guide-line export does.
        /// </summary>
        public void ExportMarkers(ExportObjectsArgs<MarkerVO> args)
        {
            try
            {
                Container.Resolve<IMarkerExporter>().Export(args);
                Path.GetDirectoryName(args.FilePath).AutoLaunch(true);
            }
            catch (Exception ex)
            {
                User.Tell($"An error occurred while exporting marker{(args.Objects.Count > 1 ? "s" : "")}. \n {ex.Message}", Errors.MessageTypes.Error);
            }
        }

        /// <summary>
        /// Uses the injected TargetExporter and, unlike the marker and guide-line exports, passes
        /// nothing to AutoLaunch afterwards.
        /// </summary>
        public void ExportTargets(ExportObjectsArgs<TargetVO> args)
        {
            try
            {
                TargetExporter.Export(args);
            }
            catch (Exception ex)
            {
                User.Tell($"An error occurred while exporting target{(args.Objects.Count > 1 ? "s" : "")}. \n {ex.Message}", Errors.MessageTypes.Error);
            }
        }
    }
}
