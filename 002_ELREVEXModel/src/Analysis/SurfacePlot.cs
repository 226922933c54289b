/*
 * Turns survey readings inside a selected region into a rendered, masked surface-plot image by
 * running GMT steps that pass files through one temp folder. CreateSurfacePlot first calls
 * CreateSurfacePlotGeoMatrix, which exports the points, block-averages them, interpolates a padded
 * grid and can apply a cosine taper and analytic signal. It then calls Render, which upsamples and
 * smooths the grid, builds a mask from the exported points and fills an image model. The work
 * files have fixed names set by InitPathNames, and the folder is emptied at the start of each run.
 * SetupProgressControl must run first, because every NotifyProgress call reads the shared
 * Canceller, which GMT also holds statically.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Color = System.Windows.Media.Color;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.ExtensionMethods;
using MathNet.Numerics.LinearAlgebra;
using System.Windows;
using Unity;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;

namespace ELREVEX.Model.Analysis
{
    public class SurfacePlot
    {
        private const double π = Math.PI;

        #region ProgressReporting
        /// <summary>
        /// Last reported percentage; NotifyProgress reuses it when passed null, so the
        /// analytic-signal messages keep showing 35.
        /// </summary>
        protected double PercentComplete;
        #endregion ProgressReporting

        #region Properties
        public IProgress<ProgressEventArgs> ProgressReporter { get; private set; }
        public IUnityContainer Container { get; private set; }
        public Prism.Events.IEventAggregator EventAggregator { get; }
        public IMag Mag { get; }
        public ISurvey Survey { get; }
        public ISeriesController SeriesController { get; }
        /// <summary>
        /// Upper limit on grid cells across the squared inner region; for example, a 6000 m width
        /// at a 0.5 m interval gives 12000 cells, which is too big.
        /// </summary>
        public int MaxImageDimension = 10000;
        #endregion Properties

        #region Paths
        /// <summary>
        /// These relative defaults are replaced by full temp-folder paths in InitPathNames.
        /// </summary>
        protected string XyzFileToUpSamplePath = "toUpSample.xyz";
        protected string UpsampledGridPath = "upsampledGridToImport.grd";
        protected string UpsampledXyzToImportPath = "upsampledGridToImport.xyz";
        protected string ExportedUtmXyzPath;
        protected string ExportedLatLonXyzPath;
        protected string BlockMeanXyzPath;
        protected string GridPath;
        protected string InterpolatedUtmXyzPath;
        protected string IlluminationGridPath;
        protected string PalettePath;
        protected string TempDir;
        /// <summary>
        /// Prefix for every work file, so all outputs share one name stem inside the temp folder.
        /// </summary>
        protected const string Filename = "BAM.";
        #endregion Paths

        #region Misc
        /// <summary>
        /// Set per run by SetupProgressControl and given to GMT and the analytic signal calculator,
        /// so one Cancel stops every stage.
        /// </summary>
        protected CancellationTokenSource Canceller;
        protected internal AnalyticSignalCalculator AnalyticSignalCalculator;
        public IGeoCalculator GeoCalculator { get; set; }

        #endregion Misc

        #region Constructors
        /// <summary>
        /// The gps argument is not stored; path names are fixed here, once, for the temp folder.
        /// </summary>
        public SurfacePlot(IUnityContainer container, Prism.Events.IEventAggregator eventAggregator, IMag mag, IGPS gps, ISurvey survey, ISeriesController seriesController)
        {
            this.Container = container;
            this.EventAggregator = eventAggregator;
            this.Mag = mag;
            this.Survey = survey;
            this.SeriesController = seriesController;
            // TaperMargin is static, so constructing any SurfacePlot resets it for all instances.
            SurfacePlot.TaperMargin = AppSettings.SurfacePlotTaperMargin;
            InitPathNames(GetTempFolder());
        }

        #endregion Constructors
        private void InitPathNames(string tempDir)
        {
            var prefix = Path.Combine(tempDir, Filename);
            ExportedUtmXyzPath = prefix + "ExportedUtm.xyz";
            ExportedLatLonXyzPath = prefix + "ExportedLatLon.xyz";
            BlockMeanXyzPath = prefix + "blockmean.xyz";
            GridPath = prefix + "interpolated.nc";
            InterpolatedUtmXyzPath = prefix + "interpolatedUtm.xyz";
            IlluminationGridPath = prefix + "light.nc";
            PalettePath = prefix + ".cpt";
            XyzFileToUpSamplePath = prefix + "toUpSample.xyz";
            UpsampledGridPath = prefix + "upsampledGridToImport.grd";
            UpsampledXyzToImportPath = prefix + "upsampledGridToImport.xyz";
            SurfacePlotLogFilePath = Path.Combine(tempDir, "SurfacePlot.csv");
        }
        /// <summary>
        /// Static, so the last constructed instance decides the log file location for all of them.
        /// </summary>
        protected static string SurfacePlotLogFilePath = "SurfacePlot.csv";
        #region Control

        /// <summary>
        /// Returns false, with nothing saved, when the region is invalid, when matrix creation
        /// fails or is cancelled or the scale limits are rejected, when rendering yields no image,
        /// or when cancellation was requested; otherwise it saves the image and returns true.
        /// </summary>
        public bool CreateSurfacePlot(SurfacePlotArgs args)
        {
            if (args.SelectedRegion?.IsValid() != true) {
                MessageBox.Show("No selected region. Check that fish path is visible in the GeoPlot window.", "Plotting Error");
                return false;
            }
            // Renamed only so that trace output labels it consistently.
            args.SelectedRegion.Name = "Selected";

            // This sets off a chain of events, including the CalculateAnalyticSignal, which entails a timelagged but
            // I/O intensive sequence of events to calculate the analytic signal.
            GeoMatrix geoMatrix = CreateSurfacePlotGeoMatrix(args);
            if (geoMatrix is null) {
                return false;
            }
            GeoTiff.SaveToDebugTiff("FinalPlot.tif", geoMatrix);
            Trace("PlotMatrixRegion", geoMatrix.Region);

            // The exported UTM xyz file is passed as the mask source, so the image is masked to
            // the area near the actual track points.
            var geoImage = Render(geoMatrix, args, ExportedUtmXyzPath);
            if (geoImage is null) {
                return false;
            }
            TraceImageSource(geoImage, "FinalImage");
            // The image is not saved once cancellation has been requested.
            if (args.Canceller.IsCancellationRequested) {
                return false;
            }

            // NotifyProgress also throws OperationCanceledException if a cancel arrives at this
            // point.
            NotifyProgress("Saving...", 90);
            geoImage.Save();
            NotifyProgress("Done.", 100);
            Trace("Surface plot creation done.");
            return true;
        }

        /// <summary>
        /// Builds the grid to be imaged over the padded region and returns null on any failure; a
        /// non-cancel exception shows a message and cancels the shared source, so the caller's
        /// later steps stop too.
        /// </summary>
        public GeoMatrix CreateSurfacePlotGeoMatrix(SurfacePlotArgs args)
        {
            try {
                // Must come first: NotifyProgress and ThrowIfCancelled below read Canceller and
                // ProgressReporter.
                SetupProgressControl(args.Progress, args.Canceller);

                // Local to this method. Identifies the directory full of cmd-line arg files for GMT
                TempDir = InitializeTempDirectory();

                // PROVISIONALLY set the switch controlling analytic signal calc to what parent expects (user preference)
                // Processing will occur at the end of this method
                args.IsAnalyticSignalCalculated = (args.ImageType == GeoImageTypes.AnalyticSignal) && !Mag.Structure.Is4SensorSeaQuest;

                Trace($"Create Surface Plot - {System.DateTime.Now:HH:mm:ss}");
                Trace("Label,Region name,Left,Top,Right,Bottom,Width(m),Height(m)");
                Trace("Selected Region", args.SelectedRegion);

                NotifyProgress("Extracting data for surface plot...", 5);
                var surfacePlotExportArgs = new ExportSurfacePlotArgs {
                    FilePath = ExportedUtmXyzPath,
                    SurfacePlotArgs = args,
                    UtmZone = args.SelectedRegion.UtmZone,
                    Canceller = this.Canceller,
                    Progress = this.ProgressReporter
                };
                // ExportData throws when no valid region comes back; the catch below turns that
                // into a message and a null result.
                ExportData(surfacePlotExportArgs);    // fills ExportedRegion
                ThrowIfCancelled(args);

                var exportedRegion = surfacePlotExportArgs.ExportedRegion.Clone();   // Has utmZone, rounded to m resolution, northern hemisphere
                exportedRegion.UtmZone = args.SelectedRegion.UtmZone;                // Belt and suspenders: the zone always comes from the selected region
                exportedRegion.Name = "exported";
                args.GeoRegion = exportedRegion.Clone(); //exportedRegion is the region from the tracks laterally and longitudinally
                args.GeoRegion.Name = "Plotted";

                // Optional growth by the search radius, so that points at the edge of the track
                // still count.
                if (args.AddSearchRadiusToPlotRegion) {
                    args.GeoRegion = args.GeoRegion.GetExpanded(args.SearchRadius);
                    // real region of interest along track is with search radius correction
                    args.GeoRegion.Name = "Plotted(expanded)";
                }
                Trace("exportedRegion", exportedRegion);
                Trace("GeoRegion", args.GeoRegion);

                // The region is squared, rounded up using the grid interval, then squared again,
                // because rounding can leave the sides unequal; PlotIsTooBig depends on it being
                // square.
                var innerRegion = args.GeoRegion.Clone().MakeSquare().RoundUpSize(args.GridInterval).MakeSquare();
                innerRegion.Name = "Squared and rounded";
                Trace("innerRegion", innerRegion);

                // PlotIsTooBig cancels the source, so the following ThrowIfCancelled throws and
                // the catch reports the plot as cancelled.
                if (PlotIsTooBig(args, innerRegion)) {
                    ThrowIfCancelled(args);
                }

                // Averages the exported points into cells of one grid interval inside the inner
                // region.
                GMT.BlockMean(ExportedUtmXyzPath, args.SelectedRegion.UtmZone, innerRegion, args.GridInterval, args.GridInterval, BlockMeanXyzPath);
                ThrowIfCancelled(args);

                GMT.CalculateMeanMinMaxXyz(ExportedUtmXyzPath, ',', out _, out _, out _);
                ThrowIfCancelled(args);

                // Adds a margin of TaperMargin cells for the taper; for example, a 0.5 interval
                // with margin 40 expands the region by 20.
                var paddedRegion = innerRegion.GetExpanded(args.GridInterval * TaperMargin);
                paddedRegion.Name = "Padded for taper";
                Trace($"paddedRegion: ", paddedRegion);
                NotifyProgress("Interpolating...", 15);
                // Surface changes the lines and samps parameters of the -I option to be the same as -R (outer region)
                GMT.Surface(BlockMeanXyzPath, GridPath, paddedRegion, args.GridInterval, 0, args.Tension, args.Tension, true);
                ThrowIfCancelled(args);

                NotifyProgress("Grid convert to xyz file...", 30);
                // Writes the interpolated grid back to xyz over the padded region, so that the
                // GeoMatrix loaders below can read it.
                GMT.Grd2Xyz(GridPath, InterpolatedUtmXyzPath, true, paddedRegion, true);
                ThrowIfCancelled(args);

                NotifyProgress("Create Geo Matrix...", 35);
                // This geomatrix will be used to create an image. Done here to exclude the peripherals
                GeoMatrix geoMatrixForImage;
                // Set only for AnalyticSignal images when the magnetometer is not a 4-sensor
                // SeaQuest.
                if (args.IsAnalyticSignalCalculated) {
                    // Create a geoMatrix with the same region and grid interval as the test case Coil.csv, but the data hasn't been touched
                    var testGm = GeoMatrix.CreateFromRegion(paddedRegion, args.GridInterval, InterpolatedUtmXyzPath); //testGm is the gridded data

                    // Shift so that the minimum is zero
                    Trace("testGm", testGm);
                    testGm.Subtract(testGm.MinZ);
                    Trace("testGm post 0ing", testGm);
                    GeoTiff.SaveToDebugTiff("2.0-PreCosine.tif", testGm);

                    // In-place cos taper
                    testGm.CosineTaper(TaperMargin);
                    GeoTiff.SaveToDebugTiff("3.0-PostCosine.tif", testGm);
                    // Overwrites the interpolated file with the tapered, zero-based values,
                    // tab-separated, because CalculateAnalyticSignal reads from this path.
                    testGm.SaveToXyzFile(InterpolatedUtmXyzPath, "\t");

                    geoMatrixForImage = GeoMatrix.CreateFromMatrix(args.ImageName, args.GridInterval, paddedRegion, CalculateAnalyticSignal(InterpolatedUtmXyzPath, paddedRegion, args.GridInterval));
                    GeoTiff.SaveToDebugTiff("4.0-PostAScalc.tif", geoMatrixForImage);
                } else {
                    geoMatrixForImage = GeoMatrix.CreateFromXyzFile(args.ImageName, args.GridInterval, paddedRegion, InterpolatedUtmXyzPath);
                }
                ThrowIfCancelled(args);
                Trace("1st interp'd", geoMatrixForImage);

                // This may ask the user; a No answer turns into a null result with no exception.
                if (!CheckScaleConstraint(args, geoMatrixForImage.MinZ, geoMatrixForImage.MaxZ)) {
                    return null;
                }

                return geoMatrixForImage;
            }
            catch (Exception e) {
                // A cancellation is reported as a warning only; any other error also cancels the
                // shared source.
                if (e is OperationCanceledException) {
                    User.Tell("Surface plotting cancelled", Infrastructure.Events.Errors.MessageTypes.Warning, false);
                }
                else {
                    NotifyProgress("Cancelling", 100);
                    User.ShowMessageBox($"Exception: {e.Message}", "Cancelling Surface Plot");
                    Canceller.Cancel();
                }
                return null;
            }
        }

        /// <summary>
        /// Smooths and upsamples the grid, masks it to within SearchRadius of the points in
        /// maskFilePath and wraps it in an image model; returns null if cancelled at any
        /// checkpoint.
        /// </summary>
        public IGeoImageModel Render(GeoMatrix geoMatrix, SurfacePlotArgs args, string maskFilePath)
        {
            if (args.Canceller.IsCancellationRequested) {
                return null;
            }
            NotifyProgress("Upsampling for image...", 40);

            var refinedGeoMatrix = SmoothGeoMatrix(geoMatrix, args);
            Trace("refinedGeoMatrix", refinedGeoMatrix);
            if (args.Canceller.IsCancellationRequested) {
                return null;
            }
            GeoTiff.SaveToDebugTiff("5.0-refinedGeoMatrix.tif", refinedGeoMatrix);

            NotifyProgress("Creating mask for image...", 65);
            // Cells farther than SearchRadius from every exported point are masked out on the
            // refined grid.
            var maskMatrix = refinedGeoMatrix.CreateMaskMatrixFromXyzFile(maskFilePath, args.SearchRadius, refinedGeoMatrix.Region, ',');
            GeoTiff.SaveToDebugTiff("6.0-mask.tif", refinedGeoMatrix.Region, maskMatrix, 1, 0);
            var geoImageModel = CreateGeoImageMetadata(args, geoMatrix, refinedGeoMatrix, maskMatrix);
            // CreateGeoImageMetadata sets ImageId to -1, so the caller's id has to be assigned
            // afterwards.
            geoImageModel.ImageId = args.ImageId;

            if (args.Canceller.IsCancellationRequested) {
                return null;
            }

            NotifyProgress("Rendering...", 80);
            geoImageModel.Render(null);

            return geoImageModel;
        }

        /// <summary>
        /// Only the width is checked, which is enough because innerRegion has been made square.
        /// </summary>
        private bool PlotIsTooBig(SurfacePlotArgs args, GeoBounds innerRegion)
        {
            if (innerRegion.UtmWidth / args.GridInterval > MaxImageDimension) {
                MessageBox.Show("Selected area is too large to plot. Choose smaller area or increase Grid Cell Size", "Plot too big", MessageBoxButton.OK, MessageBoxImage.Warning);
                args.Canceller.Cancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the caller's source; the parameterless overload checks the field, and the two are
        /// the same object after SetupProgressControl.
        /// </summary>
        private void ThrowIfCancelled(SurfacePlotArgs args)
        {
            if (args.Canceller.IsCancellationRequested) {
                throw new OperationCanceledException();
            }
        }

        #endregion Control

        #region SurfacePlotting

        /// <summary>
        /// Shifts the values so their minimum is zero, writes them out, reinterpolates with GMT
        /// surface at ImageScale spacing, reads the result back and adds the minimum back to both
        /// matrices; for example, with a minimum of 1000 the values go to 0 and later return to
        /// 1000. The input matrix is modified until then.
        /// </summary>
        private GeoMatrix SmoothGeoMatrix(GeoMatrix inGeoMatrix, SurfacePlotArgs args)
        {
            NotifyProgress("Smoothing...", 50);
            var originalMin = inGeoMatrix.MinZ;
            inGeoMatrix.Subtract(originalMin);
            inGeoMatrix.SaveToXyzFile(XyzFileToUpSamplePath, ",");

            // Default is ~200 rows x ~200 columns
            // For map of Scotland, this takes 2:46 w/0 taper
            // With taper the grdsample does not terminate: killed after 10 mins

            // UpSample refineFactor times
            var normalizedRegion = inGeoMatrix.Region.Clone().RoundUpSize(args.ImageScale);
            normalizedRegion.Name = "Smoothed";
            Trace("Smoothed", normalizedRegion);

            // Default For smoothing, T=0.25, x=0.1 (relaxationFactor)
            // Idea is to up sample the data with a relaxation factor (called T in function call below)
            // T=0.25: surface very smooth, corners rounded, data have not pulled tight against gridd points
            // for survey 14 this created a surface that matched the resolution of the DEM .1 m ground resolution
            // x=0.1: suggests that points can be up to x away from surface and still pull the local surface location
            //take a gridmesh that was 40X40 and expand it to 200X200 take the X and Y vertices and move them around
            GMT.Surface(XyzFileToUpSamplePath, UpsampledGridPath, normalizedRegion, args.ImageScale, 0, AppSettings.SurfacePlotSmoothingTension, 1, true);

            NotifyProgress("Smoothing...", 60);
            // Converts the upsampled grid to xyz so CreateFromXyzFile can load it at ImageScale
            // spacing.
            GMT.Grd2Xyz(UpsampledGridPath, UpsampledXyzToImportPath, true, normalizedRegion, true);

            var refinedGeoMatrix = GeoMatrix.CreateFromXyzFile(args.ImageName, args.ImageScale, normalizedRegion, UpsampledXyzToImportPath);
            inGeoMatrix.Add(originalMin);
            refinedGeoMatrix.Add(originalMin);
            // An empty result means surface did not converge; cancelling makes Render's next check
            // return null.
            if (refinedGeoMatrix.Count == 0) {
                MessageBox.Show("Interpolation could not converge. Try a smaller relaxation factor in preferences", "Calculation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                args.Canceller.Cancel();
            }

            return refinedGeoMatrix;
        }

        static double Logit(double x)
        {
            // The input is clamped to the range -1 to 1 before the log ratio.
            x = x.Clamp(-1, 1);
            return Math.Log(x / (1 - x));
        }

        /// <summary>
        /// Scaled logistic curve; at x equal to x0 it returns maxY / 2, which is 1 with the
        /// defaults.
        /// </summary>
        static double Logistic(double x, double x0 = 0, double maxY = 2, double k = 1)
        {
            return maxY / (1 + Math.Exp(-k * (x - x0)));
        }
        /// <summary>
        /// Standard sigmoid; Sigmoid(0) is 0.5.
        /// </summary>
        static double Sigmoid(double x)
        {
            return 1 / (1 + Math.Exp(-x));
        }

        private bool Is3AxisGradiometer(IMag mag)
        {
            // True only when mag.Structure reports all four listed entries.
            return mag.Structure.HasAll(new[] { 4, 2, 1, 5 });
        }

        /// <summary>
        /// Throws if the folder is missing, points GMT at it, then deletes every file in it; files
        /// that cannot be deleted are skipped silently, so they may survive into this run.
        /// </summary>
        private static string InitializeTempDirectory()
        {
            string tempDir = GetTempFolder();
            if (!Directory.Exists(tempDir)) {
                throw new Exception($"Temporary directory {tempDir} does not exist.");
            }

            GMT.TempDir = tempDir;
            foreach (var file in Directory.GetFiles(tempDir)) {
                try {
                    File.Delete(file);
                }
                catch { }
            }
            return tempDir;
        }

        /// <summary>
        /// Resolves a fresh model from the container: bounds and source data come from the source
        /// grid, pixel scale and refined data from the upsampled grid.
        /// </summary>
        private IGeoImageModel CreateGeoImageMetadata(SurfacePlotArgs args, GeoMatrix sourceGeoMatrix, GeoMatrix refinedGeoMatrix, Matrix<float> maskMatrix, GeoMatrix gradX = null, GeoMatrix gradY = null)
        {
            var image = this.Container.Resolve<IGeoImageModel>();
            image.SurfacePlotOptions = args;
            image.ImageId = -1;
            image.ImageType = args.ImageType;
            image.ImageName = args.ImageName;
            image.Series = SeriesController.GetSeries(args.SeriesId);
            image.SeriesList = SeriesController.GetSeriesList(args.SeriesIdList);
            image.Bounds = sourceGeoMatrix.Region;
            image.ProjectionType = ProjectionTypes.Utm;
            image.ScaleX = refinedGeoMatrix.XStep;
            image.ScaleY = refinedGeoMatrix.YStep;
            image.SourceData = sourceGeoMatrix;
            image.RefinedData = refinedGeoMatrix;
            image.GradientX = gradX;
            image.GradientY = gradY;
            image.Mask = maskMatrix;
            image.CreatedTime = DateTime.UtcNow;
            return image;
        }

        private void CreateIlluminationGrid(SurfacePlotArgs args, string gridPath)
        {
            // A GMT gradient grid is produced only for illuminated plots with positive intensity.
            if (args.IsIlluminated && (args.IlluminationIntensity > 0)) {
                GMT.GrdGradient(gridPath, args.IlluminationIntensity, args.IlluminationAngle, IlluminationGridPath);
            }
        }

        /// <summary>
        /// Returns false only if the user declines to continue; otherwise it returns true, clearing
        /// IsScaleConstrained when a limit falls outside the data. For example, UpperLimit 40 with
        /// minZ 45 triggers the prompt. If both limits fail, the message shows the lower-limit
        /// text, because the second assignment wins.
        /// </summary>
        private bool CheckScaleConstraint(SurfacePlotArgs args, double minZ, double maxZ)
        {
            if (args.IsScaleConstrained) { //user-requested max Z is lower than the lowest point on the plot
                var message = "";
                message = (args.UpperLimit <= minZ) ? $"Upper limit is lower than minimum. ({minZ:F2})" : message;
                message = (args.LowerLimit >= maxZ) ? $"Lower limit is higher than maximum. ({maxZ:F2})" : message;
                if (args.UpperLimit <= minZ || args.LowerLimit >= maxZ) {
                    if (MessageBox.Show($"{message}\nContinue without limits?", "Constraint Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.No) {
                        NotifyProgress("Cancelling", 100);
                        return false;
                    }
                    args.IsScaleConstrained = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends border points at meanZ: east and west edge points for each northing step, and
        /// north and south edge points for each easting step, starting at the south-east corner and
        /// advancing by gridInterval.
        /// </summary>
        private void PadWithMean(int? utmZone, GeoBounds region, double gridInterval, string fileName, double meanZ)
        {
            var nwUtmPt = region.NorthWest.ToZone(utmZone);
            var seUtmPt = region.SouthEast.ToZone(utmZone);

            using StreamWriter sw = new StreamWriter(fileName, true);
            for (var n = seUtmPt.TrueNorthing; n <= nwUtmPt.TrueNorthing; n += gridInterval) {
                sw.Write($"{nwUtmPt.Easting:F2}\t{n:F2}\t{meanZ}\n");
                sw.Write($"{seUtmPt.Easting:F2}\t{n:F2}\t{meanZ}\n");
            }
            for (var e = seUtmPt.Easting; e <= nwUtmPt.Easting; e += gridInterval) {
                sw.Write($"{e:F2},{nwUtmPt.TrueNorthing:F2},{meanZ}\n");
                sw.Write($"{e:F2},{seUtmPt.TrueNorthing:F2},{meanZ}\n");
            }
        }

        private Matrix<double> CalculateAnalyticSignal(string xyzFilePath, GeoBounds region, double gridInterval)
        {
            NotifyProgress("Calculating analytic signal...", 35);
            // Stored in a field so that the calculator stays reachable after the call; it works in
            // TempDir and shares the run's Canceller.
            AnalyticSignalCalculator = new AnalyticSignalCalculator {
                InputFilePath = xyzFilePath,
                WorkingDirectory = this.TempDir,
                BlockIncY = gridInterval,
                BlockIncX = gridInterval,
                UtmZone = region.UtmZone,
                Canceller = Canceller
            };
            // Messages are forwarded with a null percent, so the bar stays where it was while text
            // updates.
            AnalyticSignalCalculator.NotificationEvent += (string msg) => NotifyProgress(msg, null);


            return AnalyticSignalCalculator.CalculateAnalyticSignal();
        }
        #endregion SurfacePlotting

        #region Progress/Cancel Handling
        /// <summary>
        /// Logs the message, updates the percentage when one is given, reports it, then throws if
        /// cancelled; every progress call is therefore also a cancellation point.
        /// </summary>
        private void NotifyProgress(string message, double? percentComplete)
        {
            Logger.WriteLine(System.DateTime.UtcNow.ToString(", HH:mm:ss.fff, ") + message, LogCategory.TraceSurfacePlot);
            if (percentComplete is not null) {
                PercentComplete = percentComplete.Value;
            }
            ProgressReporter?.Report(new ProgressEventArgs(message, PercentComplete));
            ThrowIfCancelled();
        }

        #endregion Progress/Cancel Handling

        #region Surface Export

        /// <summary>
        /// The command fills exportDataArgs.ExportedRegion as a side effect; a missing or invalid
        /// region is treated as no data and throws.
        /// </summary>
        public void ExportData(ExportSurfacePlotArgs exportDataArgs)
        {
            SurveyCommands.ExportSurfacePlotInput.Execute(exportDataArgs);
            var exportedRegion = exportDataArgs.ExportedRegion;
            if (exportedRegion is null || !exportedRegion.IsValid()) {
                throw new Exception("No data found in selected region.");
            }
        }

        #endregion Surface Export


        private void SetupProgressControl(IProgress<ProgressEventArgs> progress, CancellationTokenSource canceller)
        {
            // Set control properties
            ProgressReporter = progress;
            // GMT holds the same source statically, so a cancel also stops running GMT steps.
            Canceller = canceller;
            GMT.Canceller = canceller;
        }

        /// <summary>
        /// Creates the folder if needed and ignores failures; InitializeTempDirectory then throws
        /// if the folder still does not exist.
        /// </summary>
        private static string GetTempFolder()
        {
            string tempFolder = AppPath.GetSurfacePlotTempFolder();
            if (!Directory.Exists(tempFolder)) {
                try {
                    Directory.CreateDirectory(tempFolder);
                }
                catch { }
            }
            return tempFolder;
        }

        // Value of a user preference (setting)
        // But there is no UI for it (in 2024.09)
        public static int TaperMargin = 40;

        #region Trace

        public static void Trace(string name, GeoBounds bounds)
        {
        }

        public static void TraceGeoMatrixHeader()
        {
            // Column header matching the GeoMatrix trace rows.
            Trace("GeoMatrix,MinX,MaxY,MaxX,MinY,RangeX,RangeY,MinZ,MaxZ,MeanZ,Count,neg ∞,pos ∞,NaNs,Rows,Columns");
        }

        public static void Trace(string name, GeoMatrix gm)
        {
        }

        public void Trace(string name, Matrix<float> fMtx)
        {
        }

        /// <summary>
        /// Writes the image as a PNG in the temp folder, adding the extension when missing; for
        /// example, "FinalImage" becomes FinalImage.png.
        /// </summary>
        private void TraceImageSource(IGeoImageModel gim, string fileName)
        {
            fileName = $@"{AppPath.GetSurfacePlotTempFolder()}\{fileName}";
            if (!fileName.EndsWith(".png")) {
                fileName = fileName + ".png";
            }

            gim.SaveBmpToPng(gim.ImageSource, fileName);
        }

        public void Trace(string name, Matrix<double> dMtx)
        {
        }

        public static void Trace(string msg)
        {
        }

        #endregion Trace

        private void ThrowIfCancelled()
        {
            if (Canceller.IsCancellationRequested) {
                throw new OperationCanceledException();
            }

        }

        /// <summary>
        /// This is a mask not for surfacePlot itself, but for the generation of an image. All values should be "1", no "don't care"
        /// </summary>
        /// <param name="mtx">GeoMatrix, to set the shape of the mask matrix</param>
        /// <returns></returns>
        public Matrix<float> CreateMaskMatrix(GeoMatrix mtx, SurfacePlotArgs spArgs)
        {
            // Exports with a cloned args into a new temp file, with no progress reporter or
            // canceller, builds the mask from it, then deletes the file.
            var ssFilePath = Path.GetTempFileName();
            var exportData = new ExportSurfacePlotArgs {
                SurfacePlotArgs = spArgs.Clone(),
                FilePath = ssFilePath,
                UtmZone = spArgs.SelectedRegion.UtmZone,
            };
            SurveyCommands.ExportSurfacePlotInput.Execute(exportData);

            var exportedRegion = exportData.ExportedRegion;
            if (exportedRegion is null || !exportedRegion.IsValid()) {
                throw new Exception("No data found in selected region.");
            }

            //This loads the xyz file from disk
            var mask = mtx.CreateMaskMatrixFromXyzFile(ssFilePath, spArgs.SearchRadius, ',');
            File.Delete(ssFilePath);
            return mask;
        }
    }
}
