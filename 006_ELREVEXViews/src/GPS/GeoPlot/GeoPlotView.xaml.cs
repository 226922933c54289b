/*
 * Draws a survey on a geographic plot. Stacked WPF layers hold the mag path, boat path, cable,
 * markers, guide lines, grid, boat and fish avatars, and surface plot images, and all of them are
 * placed through the model's projection. Mouse and keyboard events on the control layer record
 * positions and then pass to the current tool, while zooming and dragging change the projection's
 * scale and origin. There are two drawing paths. DrawAll rebuilds every layer from the model's
 * cache. FastDraw redraws only the grid, legend, boat, fish and cursor, then marks the plot
 * invalid so the one-second RedrawTimer runs a full DrawAll once drawing is enabled. Nearly every
 * member dereferences Model, so it must be assigned before input or drawing happens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Converters;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.Shared;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public partial class GeoPlotView : UserControl, IGeoPlotView, IGeoPlotMultiToolClient, IGeoPlotToolClient
    {
        /// <summary>
        /// Backing field for Model; the Model setter also wires DataContext, the grid and the
        /// redraw timer, so assign through the property.
        /// </summary>
        private IGeoPlotPresentationModel model;

        /// <summary>
        /// Projection scale at the moment the mag or boat path was last drawn. ScaleToPoint divides
        /// it by the new scale to get PlotRenderScale, which stretches the old geometry until the
        /// next full redraw. For example, paths drawn at scale 2 and then zoomed to scale 4 give a
        /// render scale of 0.5.
        /// </summary>
        protected double LastPathScale = 1.0;

        /// <summary>
        /// Position in ControlLayer coordinates, captured on right-button release, that the
        /// add-marker menu handlers place their items at.
        /// </summary>
        protected Point ContextMenuPosition;
        /// <summary>
        /// Created on first use by DrawBoat and kept in BoatMarkerLayer afterwards; hidden rather
        /// than removed when it should not show.
        /// </summary>
        protected Boat Boat;

        #region Pens, brushes, etc

        // ReSharper disable once InconsistentNaming
        protected Pen CablePen;
        /// <summary>
        /// All pens are built and frozen in CreateResources, which the constructor runs before
        /// InitializeLayers hands them to the layers.
        /// </summary>
        protected Pen EndArrowPen;
        /// <summary>
        /// Either a HorizontalGradAvatar or a plain orange ellipse, chosen by CreateFishAvatar from
        /// the magnetometer structure.
        /// </summary>
        protected FrameworkElement Fish;
        protected Pen NormalPen;
        protected Pen BoatPathPen;
        protected Pen MagPathPen;
        protected Pen MissingDataPen;
        /// <summary>
        /// False means the RedrawTimer will run DrawAll on its next tick (if drawing is enabled);
        /// DrawAllLayers sets it back to true.
        /// </summary>
        protected bool IsPlotValid;
        /// <summary>
        /// Snapshot of Model.Cache.Points taken at the start of each full redraw; its count decides
        /// which layers get drawn.
        /// </summary>
        protected List<GeoPlotPoint> PlotPoints;
        /// <summary>
        /// Polls once a second for an invalid plot; started by the Model setter.
        /// </summary>
        protected DispatcherTimer RedrawTimer;

        protected Brush SelectedBrush;
        protected Pen SelectedPen;
        /// <summary>
        /// Turned off while UpdateZoomSlider sets the slider from code so ZoomSlider_ValueChanged
        /// does not rescale the plot in response.
        /// </summary>
        protected bool ZoomEnabled = true;

        /// <summary>
        /// Tool that receives forwarded mouse and key events; several handlers guard it with ?.
        /// because it can be null.
        /// </summary>
        protected IGeoPlotTool tool;

        #endregion
        /// <summary>
        /// Its markers are released all at once by ClearAll before the marker layers are cleared.
        /// </summary>
        protected MarkerFactory<MarkerControl> MarkerFactory;

        protected DispatcherTimer FastDrawDelayTimer;

        /// <summary>
        /// Cursor control showing the selected point; created on first use and bound to the
        /// counter-rotation transform.
        /// </summary>
        protected PointSelectionControl SelectedPointCursor;

        /// <summary>
        /// Construction order matters: resources must exist before layers take their pens and the
        /// rotation binding, and event handlers are attached only after both are ready.
        /// </summary>
        public GeoPlotView()
        {
            InitializeComponent();
            // CreateResources builds the pens and RotationTransformBinding that InitializeLayers
            // reads on the next line.
            CreateResources();
            InitializeLayers();

            MarkerFactory = new MarkerFactory<MarkerControl>();

            SubscribeToEvents();

            // The redraw timer is created here but started only once a Model is assigned.
            RedrawTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
            RedrawTimer.Tick += RedrawTimer_Tick;

            AutoSyncToCursor =
                Utils.SafeGetAppSetting("GeoPlot.AutosyncToCursor", "False").ToUpper() == "TRUE";

            // Any case of "true" counts, because the setting is upper-cased before comparison; a
            // missing setting defaults to true.
            IsKeepFishCentered =
                Utils.SafeGetAppSetting("GeoPlot.IsKeepFishCentered", "true").ToUpper() == "TRUE";

            StartedDragFarFromMagPath = true;
            IsDraggingPlot = false;
            AutoSyncToCursor = false;
            NewScale = 1;
        }

        /// <summary>
        /// On load, applies the normal style, appends context menu items and, if a model is already
        /// set, fits the view to the whole survey.
        /// </summary>
        private void GeoPlotView_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if the style is missing, unlike TryFindResource used by
            // SetNormalStyle.
            this.Style = this.FindResource("GeoPlotViewNormalStyle") as Style;
            AddLicensedItemsToMenu();

            if(Model != null)
            {
                ShowWholeSurvey();
            }
        }

        /// <summary>
        /// Exposes the XAML layers to the presentation model and tools, which draw into them
        /// directly.
        /// </summary>
        public Panel PlotRegionParent { get { return LayoutRoot; } }

        public Panel PlotRegion { get { return plotRegion; } }

        public IGuideLineLayer GuideLineLayer { get { return this.guideLineLayer; } }

        public GeoMarkerCanvas MarkerLayer { get { return this.markerLayer; } }

        public LineMarkerCanvas LineMarkerLayer { get { return this.lineMarkerLayer; } }

        public TargetMarkerCanvas TargetMarkerLayer { get { return this.targetMarkerLayer; } }

        public Panel BackgroundImageLayer { get { return this.backgroundImageLayer; } }

        public Panel BackgroundImageThumbnailPanel { get { return this.backgroundImageThumbnailPanel; } }
        public Panel FieldSurfacePlotLayer { get { return this.fieldSurfacePlotLayer; } }

        public Panel FieldSurfacePlotThumbnailPanel { get { return this.fieldSurfacePlotThumbnailPanel; } }

        public Panel FieldSurfacePlotScaleLayer { get { return this.fieldSurfacePlotScaleLayer; } }

        public Panel GradientSurfacePlotLayer { get { return this.gradientSurfacePlotLayer; } }

        public Panel GradientPlotThumbnailPanel { get { return this.gradientPlotThumbnailPanel; } }

        public Panel GradientSurfacePlotScaleLayer { get { return this.gradientSurfacePlotScaleLayer; } }

        public Panel PartialGradientSurfacePlotLayer { get { return this.partialGradientSurfacePlotLayer; } }

        public Panel PartialGradientPlotThumbnailPanel { get { return this.partialGradientPlotThumbnailPanel; } }

        public Panel PartialGradientSurfacePlotScaleLayer { get { return this.partialGradientSurfacePlotScaleLayer; } }

        public Panel CustomSeriesSurfacePlotLayer { get { return this.customSeriesSurfacePlotLayer; } }

        public Panel CustomSeriesPlotThumbnailPanel { get { return this.customSeriesPlotThumbnailPanel; } }

        public Panel CustomSeriesSurfacePlotScaleLayer { get { return this.customSeriesSurfacePlotScaleLayer; } }

        /// <summary>
        /// Setting the model wires the view to it: DataContext and grid first, then tool reset,
        /// cache refresh, timer start and the boat and GPS-path flags.
        /// </summary>
        public IGeoPlotPresentationModel Model
        {
            get { return model; }
            set
            {
                model = value;
                DataContext = model;
                GeoPlotGrid.Model = model;
                // Key.None selects the model's default tool state for the new model.
                Model.SelectTool(Key.None);
                // The whole-survey refresh needs a laid-out size; before layout the Loaded handler
                // runs ShowWholeSurvey instead.
                if(ActualWidth > 0 && ActualHeight > 0)
                {
                    Model.RefreshCacheWithWholeSurvey();
                }

                RedrawTimer.Start();
                // The flags are nullable; == true turns null into false, and both stay on only
                // while the boat GPS connection is up.
                Model.ShowBoat = Model.ShowBoat == true && Model.BoatGps.Connection.IsConnected;
                Model.ShowGPSPath = Model.ShowGPSPath == true && Model.BoatGps.Connection.IsConnected;
            }
        }

        public bool AutoSyncToCursor
        {
            get;
            set;
        }

        /// <summary>
        /// Default plot background is SteelBlue when not set by style or binding.
        /// </summary>
        public static readonly DependencyProperty PlotBackgroundProperty = DependencyProperty.Register("PlotBackground", typeof(Brush), typeof(GeoPlotView), new FrameworkPropertyMetadata(Brushes.SteelBlue));
        public Brush PlotBackground
        {
            get { return (Brush)GetValue(PlotBackgroundProperty); }
            set { SetValue(PlotBackgroundProperty, value); }
        }

        /// <summary>
        /// Default highlight is white at alpha 64 of 255, about 25% opacity.
        /// </summary>
        public static readonly DependencyProperty ScaleLegendHighlightBrushProperty = DependencyProperty.Register("ScaleLegendHighlightBrush", typeof(Brush), typeof(GeoPlotView), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(64, 255, 255, 255))));
        public Brush ScaleLegendHighlightBrush
        {
            get { return (Brush)GetValue(ScaleLegendHighlightBrushProperty); }
            set { SetValue(ScaleLegendHighlightBrushProperty, value); }
        }

        public static readonly DependencyProperty ScaleLegendFontBrushProperty = DependencyProperty.Register("ScaleLegendFontBrush", typeof(Brush), typeof(GeoPlotView), new FrameworkPropertyMetadata(Brushes.White));
        public Brush ScaleLegendFontBrush
        {
            get { return (Brush)GetValue(ScaleLegendFontBrushProperty); }
            set { SetValue(ScaleLegendFontBrushProperty, value); }
        }

        /// <summary>
        /// Drag state read and written by the tools; CurrentDragPosition only advances when
        /// ShiftPlot or ScaleDragPlot passes its movement threshold.
        /// </summary>
        public bool IsDraggingPlot { get; set; }
        public Point CurrentDragPosition { get; set; }
        public Point StartDragPosition { get; set; }
        /// <summary>
        /// Recomputed on every mouse-down and on every move while the left button is up, so it
        /// reflects where a drag begins.
        /// </summary>
        public bool StartedDragFarFromMagPath { get; set; }

        /// <summary>
        /// Maps between geographic points and pixel positions on the path layers; every drawing
        /// routine depends on it.
        /// </summary>
        public IProjection Projection { get { return Model.Projection; } }

        public GeoBounds SelectionGeoBounds
        {
            get { return Model.PlotBounds; }
        }

        public double NewScale { get; set; }

        public bool? IsKeepFishCentered { get; set; }

        /// <summary>
        /// Pixel size of PlotArea; zero before layout, which would make ScaleToPoint divide by zero
        /// when it computes the render origin.
        /// </summary>
        public double PlotWidth
        {
            get { return PlotArea.ActualWidth; }
        }

        public double PlotHeight
        {
            get { return PlotArea.ActualHeight; }
        }

        /// <summary>
        /// Restores on-screen rendering: normal style, normal grid rendering and visible rotation
        /// controls.
        /// </summary>
        public void SetNormalStyle()
        {
            this.Style = this.TryFindResource("GeoPlotViewNormalStyle") as Style;
            this.GeoPlotGrid.SetRenderStyle("Normal");
            this.RotateSlider.ShowControls = true;
        }

        /// <summary>
        /// Switches to the export look: export style, export grid rendering and hidden rotation
        /// controls.
        /// </summary>
        public void SetExportStyle()
        {

            this.Style = this.TryFindResource("GeoPlotViewExportStyle") as Style;
            this.GeoPlotGrid.SetRenderStyle("Export");
            this.RotateSlider.ShowControls = false;
        }

        public IGeoPlotTool Tool { get { return tool; } set { tool = value; } }

        public Canvas ToolLayer { get { return this.toolLayer; } }


        /// <summary>
        /// Gives each path layer its pen and a selector for which position to read from a plot
        /// point. Selection, missing-data and mag path layers read fish positions, while the boat
        /// path and cable layers read boat positions. A null point yields null.
        /// </summary>
        private void InitializeLayers()
        {
            SelectionLayer.PathPen = SelectedPen;
            SelectionLayer.EndArrowPen = EndArrowPen;
            SelectionLayer.GetGeoPoint = point => point?.FishGeoPoint;

            missingDataLayer.PathPen = MissingDataPen;
            missingDataLayer.GetGeoPoint = point => point?.FishGeoPoint;

            MagPathLayer.PathPen = MagPathPen;
            MagPathLayer.EndArrowPen = EndArrowPen;
            MagPathLayer.GetGeoPoint = point => point?.FishGeoPoint;

            BoatPathLayer.PathPen = BoatPathPen;
            BoatPathLayer.GetGeoPoint = point => point?.BoatGeoPoint;

            CablePathLayer.PathPen = CablePen;
            CablePathLayer.GetGeoPoint = point => point?.BoatGeoPoint;

            // Marker and guide-line labels take the inverted plot rotation so their text stays
            // upright when the plot is rotated.
            LineMarkerLayer.LabelTransformBinding = RotationTransformBinding;
            MarkerLayer.LabelTransformBinding = RotationTransformBinding;
            TargetMarkerLayer.LabelTransformBinding = RotationTransformBinding;
            GuideLineLayer.LabelTransformBinding = RotationTransformBinding;
        }

        /// <summary>
        /// Builds the frozen pens and brushes. A frozen Freezable cannot be changed afterwards and
        /// needs no change tracking, so later code must build a new pen rather than edit these.
        /// </summary>
        private void CreateResources()
        {
            EndArrowPen = new Pen
                              {
                                  Brush = Brushes.Cyan,
                                  Thickness = 1,
                                  EndLineCap = PenLineCap.Flat,
                                  StartLineCap = PenLineCap.Flat
                              };
            EndArrowPen.Freeze();

            // Cyan at alpha 80 of 255, so the 7-pixel selection stroke shows the path underneath.
            SelectedBrush = new SolidColorBrush(Color.FromArgb(80, 0, 255, 255));
            SelectedBrush.Freeze();

            SelectedPen = new Pen
                              {
                                  Brush = SelectedBrush,
                                  Thickness = 7,
                                  EndLineCap = PenLineCap.Triangle,
                                  StartLineCap = PenLineCap.Flat
                              };
            SelectedPen.Freeze();

            MissingDataPen = new Pen(Brushes.Black, 1);
            MissingDataPen.Freeze();

            NormalPen = new Pen(Brushes.Orange, 1);
            NormalPen.Freeze();

            MagPathPen = new Pen(Brushes.Orange, 1);
            MagPathPen.Freeze();

            BoatPathPen = new Pen(new SolidColorBrush(Colors.White), 1);
            BoatPathPen.Freeze();

            CablePen = new Pen(new SolidColorBrush(Colors.Yellow), 2);
            CablePen.Freeze();

            // Establish binding to transform, used to position marker labels
            RotationTransformBinding = new Binding
                                           {
                                               Path = new PropertyPath(RenderTransformProperty),
                                               Source = RotateSlider.BG,
                                               Mode = BindingMode.OneWay,
                                               Converter = new InvertTransformConverter()
                                           };
        }

        /// <summary>
        /// Routes every control-layer input event to handlers that record positions and pass the
        /// event to the current tool, and hooks marker drag, zoom slider, load and resize events.
        /// </summary>
        private void SubscribeToEvents()
        {
            ControlLayer.MouseEnter += ControlLayer_MouseEnter;
            ControlLayer.MouseLeave += ControlLayer_MouseLeave;
            ControlLayer.PreviewMouseMove += ControlLayer_PreviewMouseMove;
            ControlLayer.PreviewMouseUp += ControlLayer_PreviewMouseLeftButtonUp;
            ControlLayer.PreviewMouseDown += ControlLayer_PreviewMouseDown;
            ControlLayer.MouseDown += ControlLayer_MouseDown;
            ControlLayer.PreviewMouseWheel += ControlLayer_PreviewMouseWheel;
            ControlLayer.PreviewMouseLeftButtonUp += ControlLayer_PreviewMouseLeftButtonUp;
            ControlLayer.PreviewMouseRightButtonUp += ControlLayer_PreviewMouseRightButtonUp;
            ControlLayer.PreviewKeyDown += ControlLayer_PreviewKeyDown;
            ControlLayer.PreviewKeyUp += ControlLayer_PreviewKeyUp;
            ControlLayer.KeyDown += ControlLayer_KeyDown;
            ControlLayer.KeyUp += ControlLayer_KeyUp;
            LineMarkerLayer.OnMarkerStartDrag += MarkerLayer_OnMarkerStartDrag;
            MarkerLayer.OnMarkerStartDrag += MarkerLayer_OnMarkerStartDrag;
            MarkerLayer.OnMarkerDrop += MarkerLayer_OnMarkerDrop;
            ZoomSlider.ValueChanged += ZoomSlider_ValueChanged;
            this.Loaded += GeoPlotView_Loaded;
            this.SizeChanged += GeoPlotView_SizeChanged;
        }

        /// <summary>
        /// Looks up the PlotContextMenu resource and appends an Export Map item; returns false and
        /// adds nothing when the resource is absent.
        /// </summary>
        private bool AddLicensedItemsToMenu()
        {
            var menu = TryFindResource("PlotContextMenu") as ContextMenu;
            if(menu == null)
            {
                return false;
            }

            // Add commands for managing gradient plot
            var gradientMenu = new MenuItem {Header = "_Analytic Signal Plot"};
            gradientMenu.SetBinding(GeoPlotPresentationModel.SurfacePlotUiVisibilityProperty, "Visibility");
            var setGradientPlot = new MenuItem
            {
                Header = "_Create",
                ToolTip =
                    "Create the analytic signal surface plot -- requires analysis module licence."
            };
            setGradientPlot.Click += SetGradientPlotMenuItem_OnClick;
            var clearGradientPlot = new MenuItem
            {
                Header = "_Delete",
                ToolTip =
                    "Delete the analytic signal surface plot -- requires analysis module licence."
            };
            clearGradientPlot.Click += ClearGradientPlotMenuItem_OnClick;
            gradientMenu.Items.Add(setGradientPlot);
            gradientMenu.Items.Add(clearGradientPlot);



            // Add commands to manage field plot
            var fieldMenu = new MenuItem {Header = "_Total Field Plot"};
            var setFieldPlot = new MenuItem
            {
                Header = "_Create",
                ToolTip =
                    "Create the total field surface plot -- requires analysis module licence."
            };
            setFieldPlot.Click += SetTotalFieldPlotMenuItem_OnClick;
            var clearFieldPlot = new MenuItem
            {
                Header = "_Delete",
                ToolTip =
                    "Delete the total field surface plot -- requires analysis module licence."
            };
            clearFieldPlot.Click += ClearTotalFieldPlotMenuItem_OnClick;
            fieldMenu.Items.Add(setFieldPlot);
            fieldMenu.Items.Add(clearFieldPlot);
            fieldMenu.SetBinding(GeoPlotPresentationModel.SurfacePlotUiVisibilityProperty, "Visibility");

            var exportMapMenuItem = new MenuItem
            {
                Header = "_Export Map",
                ToolTip = "Export map showing selected layers."
            };
            exportMapMenuItem.Click += ExportMap_OnClick;
            menu.Items.Add(exportMapMenuItem);

            return true;
        }

        private Cursor markerCursor;

        /// <summary>
        /// Builds the orange marker cursor once and caches it. If building throws, the arrow cursor
        /// is returned and the cache stays null, so the next read tries again.
        /// </summary>
        public Cursor MarkerCursor
        {
            get
            {
                try
                {
                    if(markerCursor == null)
                    {
                        var markerIcon = new Shared.Icons.MarkerIcon
                                             {
                                                 Foreground = Brushes.DarkOrange
                                             };
                        markerCursor = CursorUtilities.CreateCursor(markerIcon, 0, 32);
                    }

                    return markerCursor;
                }
                catch
                {
                    return Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Drawing is paused for the whole marker drag so the redraw timer cannot rebuild the
        /// marker layer under the dragged control; the drop handler turns it back on.
        /// </summary>
        private void MarkerLayer_OnMarkerStartDrag(object sender, MarkerDragEventArgs args)
        {
            Model.DisableDrawing();
        }

        /// <summary>
        /// Finishes a marker drag. The user confirms the move, the marker gets its new position,
        /// and an undoable update command is issued. Declining redraws the markers, which puts the
        /// dragged control back where it was.
        /// </summary>
        private void MarkerLayer_OnMarkerDrop(object sender, MarkerDragEventArgs e)
        {
            // Re-enabled first so the DrawMarkers calls below, including those on the decline
            // paths, are not suppressed.
            Model.EnableDrawing();
            var marker = ((MarkerControl)e.Marker).Marker;
            var newLocation = Projection.ToGeoPoint(e.Position);
            // Copy of the pre-move state, taken before the marker is changed, so the reversible
            // command has both old and new values.
            var clone = MarkerVO.Clone(marker);
            // Markers that snap to the path take the time nearest the drop point and the fish
            // position at that time. These values are written to the marker once the user
            // confirms the move.
            if(marker.SnapToPath)
            {
                var move = User.Ask(Question.MoveMarker);
                if(move == false)
                {
                    DrawMarkers();
                    return;
                }

                // The time comes from the undecimated cache so the snap uses every sample, not
                // just the thinned display points.
                marker.Time = Model.UndecimatedCache.FindTimeNearPoint(newLocation);
                marker.Location = Model.GetFishPositionAtTime(marker.Time);
            }
            else
            {
                var move = User.Ask(Question.MoveGeoMarker);
                if(move == false)
                {
                    DrawMarkers();
                    return;
                }

                marker.Location = newLocation;
            }

            // Passing old and new copies lets the command undo the move.
            UpdateMarkerCommand.Execute(new ReversibleEditCommandArgs<MarkerVO>(clone, marker));
            DrawMarkers();
            this.Tool.UpdateCursor();
        }

        /// <summary>
        /// Adds a layback marker near the last right-click position; the model resolves the exact
        /// placement.
        /// </summary>
        private void AddLaybackMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Model.AddLaybackMarkerNearPoint(this.ContextMenuPosition);
        }

        private void AddMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Model.AddMarkerNearPoint(this.ContextMenuPosition);
        }

        private void AddGeoMarkerMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.Model.AddGeoMarkerNearPoint(this.ContextMenuPosition);
        }

        /// <summary>
        /// Line markers are added by the line marker layer itself at the right-click point.
        /// </summary>
        private void AddLineMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            LineMarkerLayer.Add(ContextMenuPosition);
        }

        public Point CurrentPoint { get; set; }

        #region Mouse Events

        /// <summary>
        /// Wheel zoom uses a factor of 10^(Delta/2000), centred on the mouse. One notch of +120
        /// gives 10^0.06, about 1.148, and -120 gives about 0.871; the factor multiplies Scale
        /// before clamping. Tool is not null-checked here.
        /// </summary>
        public void ControlLayer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double userScale = Math.Pow(10, e.Delta / 2000.0);
            ScaleToMouse(userScale);
            Tool.ControlLayer_PreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Records the press point as both the current point and the drag start, and notes whether
        /// it is far from the plotted path. The event is then marked unhandled so it still reaches
        /// MouseDown, even if the tool handled it.
        /// </summary>
        public void ControlLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CurrentPoint = e.GetPosition(ControlLayer);
            StartDragPosition = CurrentPoint;
            StartedDragFarFromMagPath = Model.IsFarFromPlot(CurrentPoint);
            Tool?.ControlLayer_PreviewMouseDown(sender, e);
            e.Handled = false;
        }

        public void ControlLayer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Tool?.ControlLayer_MouseDown(sender, e);
        }

        /// <summary>
        /// Re-enables drawing after any tool action that paused it, then marks the event handled so
        /// the release goes no further.
        /// </summary>
        public void ControlLayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CurrentPoint = e.GetPosition(ControlLayer);
            Tool?.ControlLayer_PreviewMouseLeftButtonUp(sender, e);
            Model.EnableDrawing();
            e.Handled = true;
        }

        /// <summary>
        /// While no button is held, the far-from-path flag keeps updating from the mouse position
        /// in MagPathLayer coordinates.
        /// </summary>
        public void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            CurrentPoint = e.GetPosition(ControlLayer);
            if(e.LeftButton == MouseButtonState.Released)
            {
                StartedDragFarFromMagPath = Model.IsFarFromPlot(Mouse.GetPosition(MagPathLayer));
            }

            Tool?.ControlLayer_PreviewMouseMove(sender, e);
        }

        /// <summary>
        /// Gives keyboard focus back to the view and resets the cursor once the pointer leaves the
        /// plot.
        /// </summary>
        public void ControlLayer_MouseLeave(object sender, MouseEventArgs e)
        {
            Tool?.ControlLayer_MouseLeave(sender, e);
            Keyboard.Focus(this);
            UpdateCursor();
        }

        /// <summary>
        /// Focus goes to the control layer so its key handlers receive keys while the pointer is
        /// over the plot. Entering with the left button down counts as an ongoing drag.
        /// </summary>
        public void ControlLayer_MouseEnter(object sender, MouseEventArgs e)
        {
            CurrentPoint = e.GetPosition(ControlLayer);
            Keyboard.Focus(ControlLayer);
            IsDraggingPlot = e.LeftButton == MouseButtonState.Pressed;
            Tool?.ControlLayer_MouseEnter(sender, e);
        }

        /// <summary>
        /// Opens the context menu by hand at the release point and tells the model that location,
        /// so menu commands can act on it. The event is marked handled before the tool sees it.
        /// </summary>
        public void ControlLayer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            CurrentPoint = e.GetPosition(ControlLayer);
            ContextMenuPosition = e.GetPosition(ControlLayer);
            if(ControlLayer.ContextMenu != null)
            {
                ControlLayer.ContextMenu.IsOpen = true;
                Model.UpdateContextMenuLocation(ContextMenuPosition);
            }

            e.Handled = true;
            Tool.ControlLayer_PreviewMouseRightButtonUp(sender, e);
        }

        /// <summary>
        /// Releasing a key while Shift is the only modifier, with neither Windows key down, asks
        /// the model to select the tool bound to that key.
        /// </summary>
        public void ControlLayer_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(Keyboard.Modifiers == ModifierKeys.Shift && !Keyboard.IsKeyDown(Key.LWin) && !Keyboard.IsKeyDown(Key.RWin))
            {
                Model.SelectTool(e.Key);
            }

            Tool.ControlLayer_PreviewKeyUp(sender, e);
        }

        public void ControlLayer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Tool?.ControlLayer_PreviewKeyDown(sender, e);
        }

        public void ControlLayer_KeyUp(object sender, KeyEventArgs e)
        {
            Tool.ControlLayer_KeyUp(sender, e);
        }

        public void ControlLayer_KeyDown(object sender, KeyEventArgs e)
        {
            Tool.ControlLayer_KeyDown(sender, e);
        }

        #endregion

        #region View rendering

        /// <summary>
        /// The default is an empty binding; CreateResources replaces it with the counter-rotation
        /// binding used by labels and the selection cursor.
        /// </summary>
        public static readonly DependencyProperty RotationTransformBindingProperty = DependencyProperty.Register("RotationTransformBinding", typeof(Binding), typeof(GeoPlotView), new FrameworkPropertyMetadata(new Binding()));
        public Binding RotationTransformBinding
        {
            get { return (Binding)GetValue(RotationTransformBindingProperty); }
            set { SetValue(RotationTransformBindingProperty, value); }
        }

        /// <summary>
        /// NaN without a model. IsScaleValid rejects NaN, so DrawAll then asks the model to refresh
        /// instead of drawing.
        /// </summary>
        public double Scale { get { return Model == null ? double.NaN : Model.Projection.Scale; } }

        /// <summary>
        /// Relative origin (0 to 1 on each axis) about which PlotRenderScale is applied; the change
        /// callback forwards to a virtual hook that does nothing here.
        /// </summary>
        public static readonly DependencyProperty PlotRenderTransformOriginProperty = DependencyProperty.Register("PlotRenderTransformOrigin", typeof(Point), typeof(GeoPlotView), new FrameworkPropertyMetadata(new Point(0, 0), OnPlotRenderTransformOriginChanged));

        public Point PlotRenderTransformOrigin
        {
            get { return (Point)GetValue(PlotRenderTransformOriginProperty); }
            set { SetValue(PlotRenderTransformOriginProperty, value); }
        }

        private static void OnPlotRenderTransformOriginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (GeoPlotView)d;
            var oldValue = (Point)e.OldValue;
            var newValue = target.PlotRenderTransformOrigin;
            target.OnPlotRenderTransformOriginChanged(oldValue, newValue);
        }

        protected virtual void OnPlotRenderTransformOriginChanged(Point oldPlotRenderTransformOrigin, Point newPlotRenderTransformOrigin)
        {
        }

        /// <summary>
        /// Temporary scale applied to already-drawn geometry between a zoom and the next full
        /// redraw; DrawAllLayers resets it to 1.
        /// </summary>
        public static readonly DependencyProperty PlotRenderScaleProperty =
                            DependencyProperty.Register("PlotRenderScale", typeof(double), typeof(GeoPlotView), new FrameworkPropertyMetadata(1.0, OnPlotRenderScaleChanged));

        public double PlotRenderScale
        {
            get { return (double)GetValue(PlotRenderScaleProperty); }
            set { SetValue(PlotRenderScaleProperty, value); }
        }

        private static void OnPlotRenderScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoPlotView)d).OnPlotRenderScaleChanged(e);
        }


        protected virtual void OnPlotRenderScaleChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty ShiftYProperty =
                    DependencyProperty.Register("ShiftY", typeof(double), typeof(GeoPlotView), new FrameworkPropertyMetadata(0.0));

        public double ShiftY
        {
            get { return (double)GetValue(ShiftYProperty); }
            set { SetValue(ShiftYProperty, value); }
        }

        public static readonly DependencyProperty ShiftXProperty =
            DependencyProperty.Register("ShiftX", typeof(double), typeof(GeoPlotView), new FrameworkPropertyMetadata(0.0));

        public double ShiftX
        {
            get { return (double)GetValue(ShiftXProperty); }
            set { SetValue(ShiftXProperty, value); }
        }

        #endregion

        #region Scale view

        /// <summary>
        /// Refreshes both scale displays after the projection scale changes.
        /// </summary>
        public void UpdateScaleView()
        {
            UpdateScaleLegend();
            UpdateZoomSlider();
        }

        /// <summary>
        /// Scale must be positive, not infinity and not NaN to be valid
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        private bool IsScaleValid(double scale)
        {
            return !double.IsNaN(scale) && !double.IsInfinity(scale) && scale > 0;
        }

        /// <summary>
        ///     Zoom in button clicked
        ///     Binds to the XAML element.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            // ScaleToPoint multiplies Scale by the ratio, so this halves Scale around the plot
            // centre, subject to the projection's limits.
            ScalePlotToCenter(0.5);
        }

        /// <summary>
        ///     Zoom out button clicked
        ///     Binds to the XAML element.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Doubles Scale around the plot centre, clamped by the projection's limits.
            ScalePlotToCenter(2.0);
        }

        /// <summary>
        /// The legend is given metres per pixel and a fixed 100-metre grid spacing.
        /// </summary>
        private void UpdateScaleLegend()
        {
            TheScaleLegend.Scale = Projection.MetersPerPixel;
            TheScaleLegend.GridSpacing = 100.0; // meters
        }

        /// <summary>
        /// Clears rotation, refreshes the cache to the full survey extent, syncs the slider and
        /// draws the quick layers; the full redraw follows on the timer.
        /// </summary>
        private void ShowWholeSurvey()
        {
            RotateSlider.Direction = 0;

            Model.RefreshCacheWithWholeSurvey();
            UpdateZoomSlider();
            FastDraw();
        }

        /// <summary>
        /// The slider works in log10 of the scale, so projection limits of 0.01 and 100 become a
        /// range of -2 to 2. An invalid scale leaves the slider value unchanged. ZoomEnabled is off
        /// meanwhile so these assignments do not trigger a zoom.
        /// </summary>
        private void UpdateZoomSlider()
        {
            ZoomEnabled = false;
            ZoomSlider.Minimum = Math.Log10(Model.Projection.MinScale);
            ZoomSlider.Maximum = Math.Log10(Model.Projection.MaxScale);
            if(IsScaleValid(Scale))
            {
                ZoomSlider.Value = Math.Log10(Scale);
            }

            ZoomEnabled = true;
        }

        /// <summary>
        /// Converts the slider's log value back to a scale and zooms about the centre by the ratio
        /// to the current scale. For example, moving from 0 to 0.30103 when Scale is 1 gives a new
        /// scale of 2 and a ratio of 2.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if(ZoomEnabled && Model != null)
            {
                double newScale = Math.Pow(10, e.NewValue);
                double ratio = newScale / Scale;
                if(Model != null)
                {
                    ScalePlotToCenter(ratio);
                }
            }
        }

        #endregion

        #region Plot scroll and zoom

        /// <summary>
        /// In now mode, centres the projection on the latest GPS reading; in either mode it then
        /// refreshes the cursor, slider and cache and draws the quick layers.
        /// </summary>
        public void NowModeReset()
        {
            if(Model.IsNowMode)
            {
                this.Projection.SetCenter(
                    this.Model.Gps.GPSReadings.LastReading.ToGeoPlotPoint(),
                    this.PlotWidth,
                    this.PlotHeight);
            }

            this.Tool.UpdateCursor();
            this.UpdateZoomSlider();
            this.Model.ValidateCache();
            this.FastDraw();
        }

        /// <summary>
        /// Repositions the projection only in now mode, and only when there are GPS readings or a
        /// valid last position. It centres on the current GPS point when IsKeepFishCentered is
        /// true. Otherwise it keeps the current view centre and nudges it just enough to keep the
        /// fish inside a margin.
        /// </summary>
        private void SetPlotCenter()
        {
            if(this.Model.Gps.GPSReadings.Count == 0)
            {
                if(this.Model.Gps.LastValidPosition == null || !this.Model.Gps.LastValidPosition.IsValid())
                {
                    return;
                }
            }

            if(!this.Model.IsNowMode)
            {
                return;
            }

            if(this.IsKeepFishCentered == true)
            {
                this.Projection.SetCenter(this.Model.Gps.GetGeoPoint(), this.PlotWidth, this.PlotHeight);
                return;
            }

            // The current view centre is re-applied before the adjustment so
            // AdjustToKeepMagInBounds measures against the present layout.
            var centerGeo = this.Projection.GetViewGeoCenter(this.PlotWidth, this.PlotHeight);
            
            this.Projection.SetCenter(centerGeo, this.PlotWidth, this.PlotHeight);

            centerGeo = AdjustToKeepMagInBounds(centerGeo);

            this.Projection.SetCenter(centerGeo, this.PlotWidth, this.PlotHeight);
        }

        /// <summary>
        /// Returns a centre moved by exactly the amount the fish overshoots a 50-pixel margin of
        /// PlotArea. Positions are converted through MagPathLayer into PlotArea so the layer's
        /// translate and render transforms are included. For example, with a width of 800 the limit
        /// is 750, and a fish at X 770 moves the centre 20 pixels right. Returns the input when
        /// there is no last position.
        /// </summary>
        private GeoPoint AdjustToKeepMagInBounds(GeoPoint centerGeoPoint)
        {
            var pad = 50.0;
            var fishPosition = this.Model.Gps.LastValidPosition;
            if(fishPosition == null)
            {
                return centerGeoPoint;
            }

            var fishLocation = this.Projection.ToPoint(fishPosition);
            var centerLocation = this.Projection.ToPoint(centerGeoPoint);

            var fishInView = this.MagPathLayer.TranslatePoint(fishLocation, this.PlotArea);
            var centerInView = this.MagPathLayer.TranslatePoint(centerLocation, this.PlotArea);

            var maxX = this.PlotArea.ActualWidth - pad;
            var maxY = this.PlotArea.ActualHeight - pad;

            if(fishInView.X > maxX)
            {
                centerInView.X += Math.Abs(fishInView.X - maxX);
            }

            if(fishInView.X < pad)
            {
                centerInView.X -= Math.Abs(fishInView.X - pad);
            }

            if(fishInView.Y > maxY)
            {
                centerInView.Y += Math.Abs(fishInView.Y - maxY);
            }

            if(fishInView.Y < pad)
            {
                centerInView.Y -= Math.Abs(fishInView.Y - pad);
            }

            centerLocation = this.PlotArea.TranslatePoint(centerInView, this.MagPathLayer);
            return this.Projection.ToGeoPoint(centerLocation);
        }
        #endregion

        #region Selection highlight

        /// <summary>
        /// Highlights the selected range over the fish path, but only while the selection layer is
        /// visible.
        /// </summary>
        public void DrawSelectionPath(
            Point point0,
            int startIndex,
            int endIndex,
            List<GeoPlotPoint> points, 
            Point lastPoint)
        {
            if(SelectionLayer.IsVisible)
            {
                SelectionLayer.DrawOverFishPath(point0, startIndex, endIndex, points, lastPoint);
            }
        }

        public void DrawMissingDataPaths()
        {
        }

        /// <summary>
        /// Removes the selection highlight; ClearAll also calls this on every full redraw.
        /// </summary>
        public void ClearSelectedRange()
        {
            SelectionLayer.Clear();
        }
        #endregion

        #region Drawing routines

        /// <summary>
        /// Marks the plot stale so the redraw timer does a full DrawAll on its next tick.
        /// </summary>
        public void InvalidatePlot()
        {
            IsPlotValid = false;
        }

        /// <summary>
        /// The fast flag is passed to the guide line layer; ScaleToPoint uses it during interactive
        /// zooming.
        /// </summary>
        public void DrawGuideLines(bool isFastDraw = false)
        {
            GuideLineLayer.DrawAll(isFastDraw);
        }

        public void StartNewLine(Point currentPoint)
        {
            LineMarkerLayer.StartNewLine(currentPoint);
        }

        public void CancelNewLine()
        {
            LineMarkerLayer.CancelNewLine();
        }

        public void FinishNewLine(Point position)
        {
            LineMarkerLayer.FinishNewLine(position);
        }

        public void ExtendLineHighlightToTime(DateTime endTime)
        {
            LineMarkerLayer.ExtendHighlightToTime(endTime);
        }

        /// <summary>
        /// Full redraw of every layer from the current cache. The transforms from interactive pan
        /// and zoom are reset first, because the new drawing already uses the current projection.
        /// With fewer than two points, only the grid, guide lines, markers and legend are drawn.
        /// </summary>
        public void DrawAllLayers()
        {
            var s1 = new Stopwatch();
            var s2 = new Stopwatch();
            s2.Start();
            // Set at the start so the timer does not queue another full draw while this one is in
            // progress.
            IsPlotValid = true;
            PlotPoints = Model.Cache.Points;

            ClearAll();

            // Reset for new cache
            PlotRenderScale = 1;

            // Drops the pan offset that ShiftPlot and TranslatePlotLayer built up on the plot
            // layer.
            plotLayerTranslateTransform.X = 0;
            plotLayerTranslateTransform.Y = 0;
            PlotRenderTransformOrigin = new Point(.5, .5);

            SetPlotCenter();

            if(PlotPoints.Count < 2)
            {
                GeoPlotGrid.Draw();
                DrawGuideLines();
                DrawMarkers();
                UpdateScaleLegend();
            }
            else
            {
                DrawGuideLines();
                DrawMarkers();
                DrawLineMarkers();
                DrawTargets();

                s1.Restart();
                DrawBoat();
                DrawFish();
                DrawSelectedPointCursor(Model.SelectedGeoPoint);
                s1.Stop();

                s1.Restart();
                GeoPlotGrid.Draw();
                s1.Stop();
                s1.Restart();
                Model.DrawSelectedRange();
                DrawMissingDataPaths();
                s1.Stop();
                s1.Restart();

                // The paths are drawn last, and each records LastPathScale for later zoom
                // stretching.
                DrawBoatPath();
                DrawMagPath();

                UpdateScaleView();
            }

            s2.Stop();
        }

        public void DrawMarkers()
        {
            MarkerLayer.DrawAll();
        }

        public void DrawLineMarkers()
        {
            LineMarkerLayer.DrawAll();
        }

        public void DrawTargets()
        {
            TargetMarkerLayer.DrawAll();
        }

        /// <summary>
        /// Redraws the fish path when shown: clipped to survey lines if the model asks for it,
        /// otherwise bounded to the view. It records the scale the path was drawn at.
        /// </summary>
        public void DrawMagPath()
        {
            MagPathLayer.Clear();
            if(Model.ShowMagPath != true)
            {
                return;
            }

            if(Model.ClipToSurveyLines)
            {
                MagPathLayer.InLineDraw(Model.Cache.Points, Model.SurveyLine.SurveyLines);
            }
            else
            {
                MagPathLayer.BoundedDraw(Model.Cache.Points);
            }

            LastPathScale = Projection.Scale;
        }

        private void DrawPointsOnMagPath()
        {
            var oldPen = MagPathLayer.PathPen;
            var newPen = new Pen(Brushes.Yellow, 1);
            MagPathLayer.PathPen = newPen;
            MagPathLayer.DrawPointsOverFishPath(
                0,
                Model.Cache.Points.Count - 1,
                Model.Cache.Points);

            MagPathLayer.PathPen = oldPen;
        }

        /// <summary>
        /// The cable is drawn only when the cable, boat and magnetometer are all shown; otherwise
        /// the layer is left cleared.
        /// </summary>
        public void DrawCable()
        {
            CablePathLayer.Clear();
            if(Model.ShowCable == true)
            {
                if(Model.ShowBoat == true)
                {
                    if(Model.ShowMag == true)
                    {
                        CablePathLayer.DrawOverFishPath(0, Model.CableGeoPlotPoints.Count - 1, Model.CableGeoPlotPoints);
                    }
                }
            }
        }

        /// <summary>
        /// With internal GPS the boat track comes from the secondary cache, otherwise from the main
        /// cache.
        /// </summary>
        public void DrawBoatPath()
        {
            BoatPathLayer.Clear();

            if(Model.ShowGPSPath == true)
            {
                BoatPathLayer.BoundedDraw(Model.HasInternalGPS ? Model.SecondaryCache.Points : Model.Cache.Points);
                LastPathScale = Projection.Scale;
            }
        }

        /// <summary>
        /// Called when GPS input changes. The boat shows only while its GPS is connected, and the
        /// cable shows unless the structure has an AUV. In now mode the whole quick view follows;
        /// otherwise only the boat and fish move.
        /// </summary>
        public void UpdateBoatAndFish()
        {
            this.Model.ShowBoat = this.Model.BoatGps.Connection.IsConnected;
            this.Model.ShowCable = !this.Model.Mag.Structure.HasAuv;
            UpdateFishAvatar();

            if(this.Model.IsNowMode)
            {
                FastDraw();
            }
            else
            {
                DrawBoat();
                DrawFish();
            }
        }

        /// <summary>
        /// In now mode, slides the plot layer opposite to the pixel step between the last two GPS
        /// readings, so the drawn path follows the vessel without a redraw. For example, latest at
        /// (410,300) and previous at (400,305) move the layer 10 left and 5 down. It needs more
        /// than two readings.
        /// </summary>
        private void TranslatePlotLayer()
        {
            if(Model.Gps.GPSReadings.Count <= 2)
            {
                return;
            }

            var latest = this.Projection.ToPoint(this.Model.Gps.GetGeoPoint());
            var earlier = this.Projection.ToPoint(this.Model.Gps.GPSReadings[this.Model.Gps.GPSReadings.Count - 2].ToGeoPoint());

            var dX = latest.X - earlier.X;
            var dY = latest.Y - earlier.Y;

            plotLayerTranslateTransform.X = plotLayerTranslateTransform.X - dX;
            plotLayerTranslateTransform.Y = plotLayerTranslateTransform.Y - dY;
            Model.ValidateCache();

        }

        public void DrawGrid()
        {
            GeoPlotGrid.Draw();
        }

        /// <summary>
        /// Creates the selection cursor on first call, then shows it at the selected point with a
        /// time and position tooltip. It is hidden when the model turns it off or the point
        /// projects to exactly (-1,-1).
        /// </summary>
        public void DrawSelectedPointCursor(GeoPoint geoPosition)
        {
            if(SelectedPointCursor == null)
            {
                SelectedPointCursor =
                    new PointSelectionControl
                        {
                            SnapsToDevicePixels = true,
                            RenderTransformOrigin = new Point(0, 0)
                        };

                SelectedPointCursor.SetBinding(RenderTransformProperty, RotationTransformBinding);

                CursorLayer.Children.Add(SelectedPointCursor);
            }

            if(Model.ShowSelectedPointCursor != true)
            {
                SelectedPointCursor.Visibility = Visibility.Collapsed;
                return;
            }

            var point = Projection.ToPoint(geoPosition);
            if(point.X == -1.0 && point.Y == -1.0)
            {
                SelectedPointCursor.Visibility = Visibility.Collapsed;
                return;
            }

            SelectedPointCursor.SetValue(Canvas.TopProperty, point.Y);
            SelectedPointCursor.SetValue(Canvas.LeftProperty, point.X);
            SelectedPointCursor.ToolTip =
                $"Selection Point\n{Model.SelectedTime:dd-MMM-yyyy HH:mm:ss.f}\n{geoPosition.LatLonString}\n{geoPosition.UtmString}";
            SelectedPointCursor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the boat only when the model wants it, its GPS has at least three readings and the
        /// last position is inside PlotBounds. The bearing line length is the diagonal of the
        /// control, so it reaches across the whole view. The cable is redrawn whenever a last
        /// position exists.
        /// </summary>
        public void DrawBoat()
        {
            var latest = Model.BoatGps.LastValidPosition;
            if(latest == null)
            {
                return;
            }

            if(Model.ShowBoat != true || Model.BoatGps.GPSReadings.Count < 3 ||
               !Model.PlotBounds.Contains(latest?.BoatGeoPoint))
            {
                if(Boat != null)
                {
                    Boat.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if(Boat == null)
                {
                    Boat = new Boat();
                    BoatMarkerLayer.Children.Add(Boat);
                }

                Boat.GeoPosition = latest.BoatGeoPoint;
                var point = Projection.ToPoint(latest.BoatGeoPoint);
                Boat.SetValue(Canvas.LeftProperty, point.X);
                Boat.SetValue(Canvas.TopProperty, point.Y);

                Boat.Track = Model.BoatGps.Track;
                Boat.BearingLineLength = base.ActualWidth.Hypotenuse(base.ActualHeight);
                Boat.Scale = 6;

                Boat.ToolTip =
                    $"GPS position\n{latest.ReadingTime:dd-MMM-yyyy HH:mm:ss}\n{latest.BoatGeoPoint.LatLonString}\n{latest.BoatGeoPoint.UtmString}";
                Boat.Visibility = Visibility.Visible;
            }

            DrawCable();
        }

        /// <summary>
        /// Places the fish avatar at the last valid fish position, hiding it when the magnetometer
        /// is off, the position is invalid or out of view. For a horizontal gradiometer the avatar
        /// is sized in metres and rotated to the fish track. For example, a 3 m frame at 0.5 m per
        /// pixel gives 6 pixels across and 2.4 pixels along.
        /// </summary>
        public void DrawFish()
        {
            if(Model.ShowMag == false)
            {
                if(Fish != null)
                {
                    Fish.Visibility = Visibility.Collapsed;
                }

                return;
            }

            if(Projection == null)
            {
                return;
            }

            // With one reading or none, an existing avatar is hidden; if none exists yet the
            // method just ends.
            if(Model.Gps.GPSReadings.Count <= 1)
            {
                if(Fish != null)
                {
                    Fish.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else if(Model.Gps.LastValidPosition == null || !Model.Gps.LastValidPosition.FishGeoPoint.IsValid())
            {
                if(Fish != null)
                {
                    Fish.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                var latest = Model.Gps.LastValidPosition;
                if(latest == null)
                {
                    return;
                }

                // Bounds come from the current plot size, not Model.PlotBounds, so the visibility
                // test matches what is on screen.
                var bounds = Projection.CalcGeoBounds(PlotWidth, PlotHeight);
                if(!latest.IsValid() || !bounds.Contains(latest.FishGeoPoint))
                {
                    if(Fish != null)
                    {
                        Fish.Visibility = Visibility.Collapsed;
                    }

                    return;
                }

                var point = Projection.ToPoint(latest.FishGeoPoint);
                UpdateFishAvatar();
                var length = 10.0;
                var height = 10.0;
                // Here the variable named height sets Width, the frame's span across track, and
                // length sets Height, 1.2 metres along track.
                if(Fish is HorizontalGradAvatar)
                {
                    height = Math.Abs(Model.Mag.Structure.Frame.Width / Projection.MetersPerPixel);
                    length = 1.2 / Projection.MetersPerPixel;
                    Fish.RenderTransformOrigin = new Point(0.5, 0.5);
                    Fish.RenderTransform = new RotateTransform(Model.Gps.FishTrack);
                }
                else
                {
                    Fish.RenderTransform = null;
                }

                // Offsets by half the size so the avatar's centre, not its corner, sits on the
                // fish position.
                Fish.SetValue(Canvas.LeftProperty, point.X - (height / 2));
                Fish.SetValue(Canvas.TopProperty, point.Y - (length / 2));
                Fish.Width = height;
                Fish.Height = length;
                Fish.ToolTip =
                    $"Tow-Body position\n{latest.ReadingTime:dd-MMM-yyyy HH:mm:ss}\n{latest.FishGeoPoint.LatLonString}\n{latest.FishGeoPoint.UtmString}";
                Fish.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates the avatar if missing, or replaces it when its kind no longer matches the
        /// current gradiometer setting.
        /// </summary>
        private void UpdateFishAvatar()
        {
            if(Fish == null)
            {
                CreateFishAvatar();
            }

            if(Model.Mag.Structure.IsHorizontalGradiometer != (Fish is HorizontalGradAvatar))
            {
                CreateFishAvatar();
            }
        }

        /// <summary>
        /// Removes any existing avatar from BoatMarkerLayer before adding the new one, so only one
        /// fish element is ever in the layer.
        /// </summary>
        private void CreateFishAvatar()
        {
            var size = 10.0;
            if(Fish != null)
            {
                BoatMarkerLayer.Children.Remove(Fish);
                Fish = null;
            }

            if(Model.Mag.Structure.IsHorizontalGradiometer)
            {
                Fish = new HorizontalGradAvatar();
            }
            else
            {
                Fish = new Ellipse
                           {
                               Width = size,
                               Height = size,
                               Fill = Brushes.Orange
                           };
            }

            BoatMarkerLayer.Children.Add(Fish);
        }

        #endregion

        #region Window event handlers

        /// <summary>
        /// A resize stales the full drawing; the quick layers redraw at once and the rest waits for
        /// the timer.
        /// </summary>
        private void GeoPlotView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidatePlot();
            FastDraw();
        }

        /// <summary>
        /// Redraws only when the plot is stale and drawing is not paused, for example by a marker
        /// drag.
        /// </summary>
        private void RedrawTimer_Tick(object sender, EventArgs e)
        {
            if(Model.IsDrawingEnabled && !IsPlotValid)
            {
                DrawAll();
            }
        }

        #endregion

        /// <summary>
        /// Empties every drawn layer and releases factory markers; DrawAllLayers calls it before
        /// rebuilding.
        /// </summary>
        public void ClearAll()
        {
            ClearForFastDraw();
            MarkerFactory.DisuseAll();
            MarkerLayer.Clear();
            LineMarkerLayer.Clear();
            TargetMarkerLayer.Clear();
            MagPathLayer.Children.Clear();
            BoatPathLayer.Children.Clear();
            ClearSelectedRange();
            GuideLineLayer.Clear();
            missingDataLayer.Clear();
        }

        public void ClearForFastDraw()
        {
            GeoPlotGrid.Clear();
        }

        /// <summary>
        /// Pans once the pointer has moved more than the square root of 10, about 3.2 pixels. For
        /// example, a move of (3,2) gives 9+4=13 and pans. Screen Y grows downward, so dY is
        /// negated for the projection. The layer transform moves the existing drawing with the
        /// mouse until the next redraw.
        /// </summary>
        public void ShiftPlot(Point newPosition)
        {
            var dY = -1.0 * (newPosition.Y - CurrentDragPosition.Y);
            var dX = newPosition.X - CurrentDragPosition.X;

            if(((dX * dX) + (dY * dY)) > 10)
            {
                CurrentDragPosition = newPosition;

                Projection.ShiftOrigin(-dX, -dY);
                plotLayerTranslateTransform.X += dX;
                plotLayerTranslateTransform.Y -= dY; 
                this.Model.ValidateCache();
                FastDraw();
            }
        }

        /// <summary>
        /// Vertical drag zoom: each step over 4 pixels scales by 10^(dY/500) about the centre.
        /// Dragging up 50 pixels gives 10^0.1, about 1.259.
        /// </summary>
        public void ScaleDragPlot(Point newPosition)
        {
            var dY = CurrentDragPosition.Y - newPosition.Y;
            if(4 < Math.Abs(dY))
            {
                CurrentDragPosition = newPosition;
                var ratio = Math.Pow(10, dY / 500.0);
                ScalePlotToCenter(ratio);
            }
        }

        public void ScalePlotToCenter(double ratio)
        {
            var point = new Point(PlotWidth / 2, PlotHeight / 2);
            ScaleToPoint(ratio, point);
        }

        public void ScaleToMouse(double ratio)
        {
            var point = Mouse.GetPosition(ControlLayer);
            ScaleToPoint(ratio, point);
        }

        /// <summary>
        /// Zooms so the geographic point under the given pixel stays there. The geo point is taken
        /// before the scale changes, and the origin is then shifted by the pixel gap between its
        /// new projected spot and the original. The render scale stretches old paths, pivoting on
        /// the point, or on the centre in now mode. For example, a point at (200,150) in an 800 by
        /// 600 plot gives origin (0.25,0.25).
        /// </summary>
        public void ScaleToPoint(double ratio, Point thePoint)
        {
            var newScale = Scale * ratio;
            // The new scale is clamped to the projection's limits before use, so large wheel or
            // drag ratios cannot leave them.
            newScale = newScale.Clamp(Projection.MinScale, Projection.MaxScale);
            var geo = Projection.ToGeoPoint(thePoint);
            Projection.Scale = newScale;

            var p1 = Projection.ToPoint(geo);

            if(!Model.IsNowMode)
            {
                PlotRenderTransformOrigin = new Point(thePoint.X / PlotWidth, thePoint.Y / PlotHeight);

                PlotRenderScale = LastPathScale / Projection.Scale;

                var dX = p1.X - thePoint.X;
                var dY = p1.Y - thePoint.Y;

                Projection.ShiftOrigin(dX, -dY);
            }
            else
            {
                PlotRenderTransformOrigin = new Point(0.5, 0.5);

                PlotRenderScale = LastPathScale / Projection.Scale;

                var dX = p1.X - thePoint.X;
                var dY = p1.Y - thePoint.Y;

                Projection.ShiftOrigin(dX, -dY);

            }


            // The cache is marked stale so the next full draw refetches points for the new scale.
            Model.IsCacheValid = false;
            FastDraw();
            DrawGuideLines(true);
        }



        /// <summary>
        /// Full draw entry point. Nothing happens while drawing is paused. A stale cache or invalid
        /// scale hands off to the model's RefreshAndDraw; otherwise every layer is redrawn
        /// directly.
        /// </summary>
        public void DrawAll()
        {
            if(!Model.IsDrawingEnabled)
            {
                return;
            }

            if(!Model.IsCacheValid || !IsScaleValid(Scale))
            {
                Model.RefreshAndDraw();
                return;
            }

            DrawAllLayers();
        }

        /// <summary>
        ///     Perform a cheap draw in the case when the cache is still valid. This works for certain events like
        ///     GPS input, etc. Changes to the grid, symbols, mag path and bba are deferred for the next full draw.
        /// </summary>
        public void FastDraw()
        {
            ClearForFastDraw();
            // Recentring comes before the now-mode translation so the layer offset is applied
            // relative to the new centre.
            SetPlotCenter();
            if(Model.IsNowMode)
            {
                TranslatePlotLayer();
            }

            DrawSelectedPointCursor(Model.SelectedGeoPoint);
            GeoPlotGrid.Draw();
            UpdateScaleLegend();
            DrawBoat();
            DrawFish();
            // Marks the plot stale at the end so the redraw timer later completes the deferred
            // full drawing.
            InvalidatePlot();
        }

        private void ShowDebugText(string msg)
        {
        }

        private void UpdateDebugText()
        {
        }

        #region Export Background Image

        /// <summary>
        /// Opens the image download dialog for the area currently visible in the control, then
        /// redraws.
        /// </summary>
        private void DownloadImageMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var bounds = Model.Projection.CalcGeoBounds(base.ActualWidth, base.ActualHeight);
            ShowDownloadImageDialogCommand.Execute(bounds);
            DrawAll();
        }

        #endregion

        #region Control Layer amd Cursor Utilities

        /// <summary>
        /// Capture keeps mouse events flowing to the control layer while a tool drags outside it.
        /// </summary>
        public void ControlCaptureMouse()
        {
            ControlLayer.CaptureMouse();
        }

        public void ControlReleaseMouseCapture()
        {
            ControlLayer.ReleaseMouseCapture();
        }

        /// <summary>
        /// Lets the tool choose its cursor, then falls back to the arrow whenever the pointer is
        /// not over the plot.
        /// </summary>
        public void UpdateCursor()
        {
            if(tool != null)
            {
                tool.UpdateCursor();
            }

            if(!ControlLayer.IsMouseOver)
            {
                Cursor = Cursors.Arrow;
            }
        }

        public void SetCursor(Cursor cur)
        {
            Cursor = cur;
        }

        #endregion

        #region Context menu events

        private void CopyLocationMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            Model.CopyContextMenuLocationToClipboard();
        }

        private void GotoLatLonMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ShowGoToLatLonDialogCommand.Execute(Model.ToolLocation);
        }

        /// <summary>
        /// Asks before deleting all background images, with No as the default answer; with none
        /// loaded it just tells the user.
        /// </summary>
        private void ClearMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if(Model.BackgroundImagePm.ImageCount > 0)
            {
                if(MessageBoxResult.Yes == MessageBox.Show("Delete all background images?", "Delete images", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    DeleteGeoImagesCommand.Execute(GeoImageTypes.Background.Name);
                }
            }
            else
            {
                User.Tell("No images to delete.");
            }
        }

        private void ClearGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if(Model.GradientSurfacePlotPm.ImageCount > 0)
            {
                if(MessageBoxResult.Yes == MessageBox.Show("Delete all analytic signal plots?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    DeleteGeoImagesCommand.Execute(GeoImageTypes.Gradient.Name);
                }
            }
            else
            {
                User.Tell("No plots to delete.");
            }
        }

        private void ClearPartialGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if(Model.PartialGradientSurfacePlotPm.ImageCount > 0)
            {
                if(MessageBoxResult.Yes == MessageBox.Show("Delete all gradient plots?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    DeleteGeoImagesCommand.Execute(GeoImageTypes.PartialGradient.Name);
                }
            }
            else
            {
                User.Tell("No plots to delete.");
            }
        }

        private void ClearTotalFieldPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if(Model.FieldSurfacePlotPm.ImageCount > 0)
            {
                if(MessageBoxResult.Yes == MessageBox.Show("Delete all total field plots?", "Total Field Plot", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    DeleteGeoImagesCommand.Execute(GeoImageTypes.Field.Name);
                }
            }
            else
            {
                User.Tell("No plots to delete.");
            }
        }

        private void ClearCustomSeriesPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if(Model.CustomSeriesSurfacePlotPm.ImageCount > 0)
            {
                if(MessageBoxResult.Yes == MessageBox.Show("Delete all other series plots?", "Other Series Plot", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    DeleteGeoImagesCommand.Execute(GeoImageTypes.CustomSeries.Name);
                }
            }
            else
            {
                User.Tell("No plots to delete.");
            }
        }

        private void ExportBackgroundImageMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ExportImageFromMenu(GeoImageTypes.Background, sender as MenuItem, Model.BackgroundImagePm.ImageCount);
        }

        private void ExportTotalFieldPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ExportImageFromMenu(GeoImageTypes.Field, sender as MenuItem, Model.FieldSurfacePlotPm.ImageCount);
        }

        private void ExportGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ExportImageFromMenu(GeoImageTypes.Gradient, sender as MenuItem, Model.GradientSurfacePlotPm.ImageCount);
        }

        private void ExportPartialGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ExportImageFromMenu(GeoImageTypes.PartialGradient, sender as MenuItem, Model.PartialGradientSurfacePlotPm.ImageCount);
        }

        private void ExportCustomSeriesPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ExportImageFromMenu(GeoImageTypes.CustomSeries, sender as MenuItem, Model.CustomSeriesSurfacePlotPm.ImageCount);
        }

        /// <summary>
        /// Exports images of one kind to a folder the user picks, then launches the folder path.
        /// PNG is used unless the menu header contains "tif", checked case-insensitively. Nothing
        /// happens with zero images, a non-MenuItem sender, or a cancelled folder dialog.
        /// </summary>
        private void ExportImageFromMenu(GeoImageType imageType, MenuItem menuItem, int imageCount)
        {
            if(imageCount <= 0)
            {
                User.Tell("No plots to export.");
                return;
            }

            if(menuItem == null)
            {
                return;
            }

            var format = GeoImageFormats.png;
            if(menuItem.Header.ToString().ToLower().Contains("tif"))
            {
                format = GeoImageFormats.tif;
            }

            if(GetPathDialog.GetExportFolderPath(out var filePath))
            {
                var args = new ExportSurfacePlotArgs
                {
                    ImageType = imageType,
                    FilePath = filePath,
                    FileFormat = format
                };

                ExportSurfacePlotImage.Execute(args);
                filePath.AutoLaunch();
            }
        }

        /// <summary>
        /// Creates the analytic signal surface plot through the model.
        /// </summary>
        private void SetGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            Model.CreateSurfacePlot(GeoImageTypes.AnalyticSignal);
        }

        private void SetTotalFieldPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            Model.CreateSurfacePlot(GeoImageTypes.Field);
        }

        private void SetCustomSeriesPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            Model.CreateSurfacePlot(GeoImageTypes.CustomSeries);
        }

        private void SetPartialGradientPlotMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            Model.CreateSurfacePlot(GeoImageTypes.PartialGradient);
        }

        private void ExportMap_OnClick(object sender, RoutedEventArgs e)
        {
            Model.ExportMap();
        }

        /// <summary>
        /// Toggles one shared colour scale versus a scale per image for the surface plot kind named
        /// by the menu item, with total field as the fallback. With fewer than two images it does
        /// nothing. Cancel sets HasCommonScale to the opposite of the item's new checked state, and
        /// OK re-renders every image.
        /// </summary>
        private void CommonScaleMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var isChecked = menuItem.IsChecked;

            IGeoImagePresentationModel pm;
            switch(menuItem.Name)
            {
                case "CommonGradientScaleMenuItem": pm = Model.GradientSurfacePlotPm; break;
                case "CommonPartialGradientScaleMenuItem": pm = Model.PartialGradientSurfacePlotPm; break;
                case "CommonCustomSeriesScaleMenuItem": pm = Model.CustomSeriesSurfacePlotPm; break;
                default: pm = Model.FieldSurfacePlotPm; break;
            }

            if(pm.MultiGeoImageModel.ImageModels.Count < 2)
            {
                return;
            }

            var caption = isChecked ? "Set Common Scale" : "Set one scale per image";

            var msg = $"Changing scale requires re-rendering {pm.MultiGeoImageModel.ImageModels.Count} images. Continue?";

            if(MessageBoxResult.Cancel == MessageBox.Show(msg, caption, MessageBoxButton.OKCancel))
            {
                pm.HasCommonScale = !isChecked;
            }
            else
            {
                pm.RerenderAll();
            }
        }

        #endregion
    }
}
