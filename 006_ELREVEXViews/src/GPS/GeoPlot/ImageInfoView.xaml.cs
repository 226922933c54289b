/*
 * Builds a window that shows an image's details and the options it was plotted with. The window is
 * bound to itself. The model constructor runs Init at once, which works out the ground size, the
 * plot units and the selected-lines text. When the window is Loaded, it fetches the paragraph
 * styles and runs Render, which appends heading and label/value rows to MainTableRowGroup. Init
 * must run before Render, because the Area row reads LengthX, LengthY and Area. The Style fields
 * must be set before any row is created, or the rows get a null style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.GPS.GeoPlot {

    /// <summary>
    /// Interaction logic for ImageInfoView.xaml
    /// </summary>
    public partial class ImageInfoView : Window {
        public IGeoImageModel GeoImageModel { get; set; }
        public IGeoImagePresentationModel GeoImagePresentationModel { get; set; }
        public double LengthX { get; set; }
        public double LengthY { get; set; }
        public double Area { get; set; }
        public string SelectedLinesText { get; set; }
        public bool HasCommonScale { get; set; }
        public string PlotUnits { get; set; }

        /// <summary>
        /// The Loaded handler is attached before InitializeComponent, so it is in place before the
        /// window can load. Init runs after InitializeComponent, so values it sets are ready before
        /// Loaded fires.
        /// </summary>
        public ImageInfoView (IGeoImageModel geoImageModel, IGeoImagePresentationModel geoImagePresentationModel) {
            GeoImageModel = geoImageModel;
            GeoImagePresentationModel = geoImagePresentationModel;
            DataContext = this;
            Loaded += ImageInfoView_Loaded;
            InitializeComponent ();
            Init ();
        }

        /// <summary>
        /// After components are loaded, we can perform actions referencing their existence.
        /// </summary>
        private void ImageInfoView_Loaded (object sender, RoutedEventArgs e) {
            // Fetch the styles defined in our XAML
            HeaderStyle = (Style) TryFindResource ("StatusPanelHeadingParaStyle");
            LabelParagraphStyle = (Style) TryFindResource ("StatusPanelDataLabelParaStyle");
            DataParagraphStyle = (Style) TryFindResource ("StatusPanelDataTextParaStyle");

            // Build table rows and cells
            Render (MainTableRowGroup.Rows, GeoImageModel);
        }

        #region DataBinding Initialization

        /// <summary>
        /// This constructor does not hook Loaded or call Init, and it leaves both models null, so
        /// no table rows are ever built.
        /// </summary>
        public ImageInfoView () {
            InitializeComponent ();
            // alias this as the DataContext, so that the DataBinding will work.
            DataContext = this;
        }
        #endregion

        #region Private

        /// <summary>
        /// Preinitialized style for paragraphs containing a section heading.
        /// </summary>
        private Style HeaderStyle;

        /// <summary>
        /// Preinitialized style for paragraphs containing data heading text.
        /// </summary>
        private Style LabelParagraphStyle;

        /// <summary>
        /// Preinitialized style for paragraphs containing data text.
        /// </summary>
        private Style DataParagraphStyle;


        /// <summary>
        /// Creates a &lt;tr&gt; object for a data entry in this view.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private TableRow CreateTableRow (string label, string value) {
            // Builds a two-cell row: the label cell gets a heavier left border (1), the data cell
            // a heavier bottom border (1), and the other edges 0.5.
            var myRowObject = new TableRow ();
            var rowCells = myRowObject.Cells;

            var labelParagraph = new Paragraph (new Run (label));
            labelParagraph.Style = LabelParagraphStyle;
            rowCells.Add (new TableCell (labelParagraph) { BorderBrush = Brushes.DarkGray, BorderThickness = new Thickness (1, 0.5, 0.5, 0.5)});

            var dataParagraph = new Paragraph (new Run (value));
            dataParagraph.Style = DataParagraphStyle;
            rowCells.Add (new TableCell (dataParagraph) { BorderBrush = Brushes.DarkGray, BorderThickness = new Thickness (0.5, 0.5, 0.5, 1)});

            return myRowObject;
        }

        /// <summary>
        /// Creates a 1 cell &lt;tr&gt; for a section heading object
        /// </summary>
        /// <returns></returns>
        private TableRow CreateLabelRow (string label) {
            // Builds a single-cell row for a heading, styled with HeaderStyle rather than the data
            // styles.
            var myRowObject = new TableRow ();
            var rowCells = myRowObject.Cells;
            var groupHeaderParagraph = new Paragraph (new Run (label));
            groupHeaderParagraph.Style = HeaderStyle;
            rowCells.Add (new TableCell (groupHeaderParagraph));
            return myRowObject;
        }

        /// <summary>
        /// Adds a HTML &lt;tr&gt; to the main table.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="value"></param>
        /// <param name="show"></param>
        private void Add (string label, string value, bool? show = true) {
            // A row is added only when show is exactly true; both false and null hide it. For
            // example, when GetPalette returns null, palette?.IsConstrained is null, so both limit
            // rows are left out.
            if (show != true) return;
            var added = CreateTableRow (label, value);
            MainTableRowGroup.Rows.Add (added);
        }

        private void AddHeader (string label, bool? show = true) {
            if (show != true) return;
            var added = CreateLabelRow (label);
            MainTableRowGroup.Rows.Add (added);
        }

        /// <summary>
        /// Renders the geophysical background data.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="gim"></param>
        private void Render (TableRowCollection rows, IGeoImageModel gim) {

            // The model is reloaded first, so the values read below, and the palette, reflect its
            // current state.
            gim.Reload (false);

            // May return null if the palette has not yet been calculated
            var palette = GetPalette ();
            // HasCommonScale is copied here, at load time, not in the constructor, so the "Using
            // Common Scale" row shows the value when the window opens.
            HasCommonScale = GeoImagePresentationModel.HasCommonScale;

            var options = gim.SurfacePlotOptions;

            // A null name gives the plain heading "Image Details"; otherwise the name is quoted,
            // as in Details for "Survey A".
            var imgDiagnostic = gim.ImageName == null ? "Image Details" : "Details for \"" + GeoImageModel.ImageName + "\"";

            AddHeader (imgDiagnostic);
            Add ("Created", $"{gim.CreatedTime:yyyy-MMM-dd HH:mm}");
            Add ("Scale", $"{gim.ScaleX:F3}m/px");
            Add ("Dimensions", $"{gim.ImageWidth:F0} X {gim.ImageHeight:F0}px");
            Add ("Top Left", gim.Bounds.TopLeft.LatLonString);
            Add ("Top Left - UTM", gim.Bounds.TopLeft.UtmString);
            Add ("Area", $"{LengthX:F1}m X {LengthY:F1}m = {Area:F0}m²");
            // Background images, and images with no plot options, stop after the general block, so
            // every section below can assume options is not null.
            if (gim.ImageType == GeoImageTypes.Background || options == null) return;


            AddHeader ("Data");

            // Lower and upper bounds are taken from the first two slot ids, so there must be at
            // least two of them; with fewer, the row is left out.
            if (gim.ImageType == GeoImageTypes.PartialGradient && gim.SurfacePlotOptions.GradientSlotIds.Length > 1) {
                var lower = Infrastructure.Mag.SlotId.ToString (gim.SurfacePlotOptions.GradientSlotIds[0]);
                var upper = Infrastructure.Mag.SlotId.ToString (gim.SurfacePlotOptions.GradientSlotIds[1]);
                Add ("Partial Gradient", lower + " - " + upper);
            }

            if (gim.ImageType == GeoImageTypes.CustomSeries) {
                // Aggregate appends ", " after each name, and TrimEnd then strips the trailing
                // separator. For example, A and B give "A, B, ", which becomes "A, B". With zero
                // or one series, only the single Series row is shown.
                if (gim.SeriesList?.Count > 1)
                    Add ("Series List", gim.SeriesList.Aggregate ("", (sum, s) => sum + s.DisplayName + ", ").TrimEnd (',', ' ') ?? "");
                else
                    Add ("Series", GeoImageModel.Series?.DisplayName ?? "");
            }
            Add ("Selected Lines", SelectedLinesText ?? "");
            Add ("Base Station Corrected", $"{options.ApplyBaseStationCorrection}");

            AddHeader ("Bias Correction", options.IsHeadingBiasWanted);
            Add ("Line Heading", $"{options.LineBearing:F1} ± {options.HeadingTolerance:F1}°", options.IsHeadingBiasWanted);
            Add ("Line Bias", $"{options.LineHeadingBias:F2}{PlotUnits}", options.IsHeadingBiasWanted);
            Add ("Tie Bias", $"{options.TieHeadingBias:F2}{PlotUnits}", options.IsHeadingBiasWanted);

            // SelectedLines?.Count is null when the list is null, and the comparison is then
            // false, so a null list hides the levelling rows just as an empty one does.
            AddHeader ("Line Leveling", options.SelectedLines?.Count > 0 && options.IsMagLineLevellingWanted);
            Add ("Mags in arrays are leveled", $"{options.IsMagLineLevellingWanted}", options.SelectedLines?.Count > 0 && options.IsMagLineLevellingWanted);

            AddHeader ("Rendering");
            Add ("Line Spacing", $"{options.LineSpacing:F2}m");
            Add ("Blanking", $"{options.SearchRadius:F2}m");
            Add ("Grid Cell Size", $"{options.GridInterval:F2}m");

            AddHeader ("Color Scale");
            Add ("Color Distribution", options.IsPaletteLinear ? "Linear" : "Equal Area");
            Add ("Using Common Scale", $"{HasCommonScale}");

            string maxLimitLabel = "Upper Limit";
            // Both limit rows depend on the palette being constrained, and the values carry
            // PlotUnits. For example, MaxZ 12.345 with units nT shows as "12.35nT".
            Add (maxLimitLabel, $"{palette?.MaxZ:F2}{PlotUnits}", palette?.IsConstrained);
            string minLimitLabel = "Lower Limit";
            Add (minLimitLabel, $"{palette?.MinZ:F2}{PlotUnits}", palette?.IsConstrained);
            Add ("Illumination Angle", $"{options.IlluminationAngle:F0}°", options.IsIlluminated);
            // The intensity is multiplied by 100 and printed as a percentage, so 0.75 shows as
            // "75%".
            Add ("Illumination Intensity", $"{options.IlluminationIntensity * 100.0:F0}%", options.IsIlluminated);
        }

        private void Init () {
            var opts = GeoImageModel?.SurfacePlotOptions;
            // Dimensions are computed whenever a model exists, even with no options;
            // CalcGeoDimensions then falls back to the pixel size.
            if (GeoImageModel != null) CalcGeoDimensions (opts);
            // With no options or a Background image, the units stay at their default of null.
            if (opts == null || GeoImageModel.ImageType == GeoImageTypes.Background) return;
            PlotUnits = opts.IsAnalyticSignalPlot ? "nT/m" : "nT";
            // SelectedLinesText is used later by Render; the count form reads, for example, "3
            // lines selected".
            SelectedLinesText = opts.SelectedLines?.Count > 0 ? $"{opts.SelectedLines.Count} lines selected" : "No lines selected, showing all readings within area";
        }

        #region Model based calculations

        /// <summary>
        /// With no selected region, the size is pixel size times scale: ScaleX 0.5 and width 400
        /// give LengthX = 200 m. With a region, the search radius is added on both sides:
        /// SearchRadius 2 and UtmWidth 100 give 104 m. Area is always LengthX × LengthY.
        /// </summary>
        private void CalcGeoDimensions (SurfacePlotArgs opts) {
            if (opts?.SelectedRegion == null) {
                LengthX = GeoImageModel.ScaleX * GeoImageModel.ImageWidth;
                LengthY = GeoImageModel.ScaleY * GeoImageModel.ImageHeight;
                Area = LengthX * LengthY;
                return;
            }

            LengthX = opts.SearchRadius * 2 + opts.SelectedRegion.UtmWidth;
            LengthY = opts.SearchRadius * 2 + opts.SelectedRegion.UtmHeight;
            Area = LengthX * LengthY;
        }

        /// <summary>
        /// The shared common palette wins over the image's own palette; the result is null when
        /// neither has been calculated.
        /// </summary>
        private Palette GetPalette ()
            => GeoImagePresentationModel.MultiGeoImageModel.CommonPalette ?? GeoImageModel.Palette;
        #endregion

        #endregion

    }
}
