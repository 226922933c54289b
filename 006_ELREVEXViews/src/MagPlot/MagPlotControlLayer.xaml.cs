/*
 * Hosts the plot's interactive surface: a ControlHolder panel with a hairline cursor and a
 * translucent selection highlight that is created on first use. Mouse and key events from
 * ControlHolder go to a pluggable tool, built in the constructor with this layer as its client.
 * The public methods for moving the hairline, dragging the highlight and applying scale or shift
 * changes are the operations offered to that tool. Pixel positions are turned into fractions of
 * the panel width before they reach the model. The highlight pushes its range to the model on
 * mouse moves, drags, deletes and undeletes, and is redrawn from the model's range when the panel
 * is resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.MagPlot.Tools;
using ELREVEX.Views.Shared;
using Prism.Commands;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// UserControl to hold the UI guts of the mag plot control.
    /// This includes the substrate for the various drawn elements in the
    /// plot (ie: the graph data, axes, graticules, labels, etc) as well as
    /// system for handling zooming, dragging, etc.
    /// Actual elements might also be in their own UserControls (eg: marked section lines)
    /// </summary>
    public partial class MagPlotControlLayer : UserControl, IMagPlotControlLayer, IMagPlotToolClient
    {
        #region Fields with Backers

        /// <summary>
        /// Read once in the constructor from app settings. When true, moving the hairline or
        /// extending the highlight also calls the model's SelectPoint with the matching width
        /// fraction.
        /// </summary>
        private bool autosyncToHairlineCursor;
        
        #endregion

        public MagPlotControlLayer()
        {
            InitializeComponent();

            // Double.Parse throws if the setting is present but not a number in the app settings
            // culture. When the setting is absent, the default "2.0" gives a factor of 2, which
            // ApplyChangeToShiftX applies with its sign flipped.
            ShiftFactor = Double.Parse(Utils.SafeGetAppSetting("MagPlot.ShiftFactor", "2.0"), Utils.AppSettingsCulture);
            // The layer subscribes so that ShowShiftDragWarning changes made elsewhere update the
            // warning banner while it is open.
            UserSettings.Default.PropertyChanged += UserSetting_PropertyChanged;
            // The comparison ignores case, so "true", "True" and "TRUE" all turn autosync on. Any
            // other value turns it off.
            autosyncToHairlineCursor = (Utils.SafeGetAppSetting("MagPlot.AutosyncToHairlineCursor", "False")).ToUpper() == "TRUE";

            SizeChanged += MagPlotControlPanel_SizeChanged;
            // ControlHolder comes from InitializeComponent, so both of these calls must come after
            // it. The hairline is added to ControlHolder before any selection highlight, because
            // the highlight is only created later on first access.
            SubscribeToControlHolderEvents();
            CreateHairlineCursor();

            // Tool must be assigned before anything sets Model, because the Model setter writes
            // Tool.Model.
            Tool = new MultiTool(this);

            // Registers the handler with the shared toggle command, so playback-head toggles
            // raised anywhere through that command reach this layer's hairline.
            ViewCommands.TogglePlaybackHeadCommand.RegisterCommand(new DelegateCommand<bool?>(TogglePlayhead));

            // The warning banner depends on Model.IsNowMode, so its visibility is first decided
            // once the control has loaded rather than in the constructor.
            Loaded += MagPlotControlLayer_Loaded;
        }



        #region IMagPlotControlLayer Members

        //when tracks are closely spaced you will sometimes not get a move event when the
        //mouse enters the panel but only the first time the mouse is moved, therefor
        //we need to capture the mouse position for when we get the enter so we can tell
        //the tools, in case they need to do things on mouse enter
        public Point ContextMenuPosition { get; set; }
        /// <summary>
        /// StartDraggingSelectionHighlight anchors a new highlight at this X.
        /// </summary>
        public Point LastMousePosition { get; set; }

        /// <summary>
        /// The value -1 means "no drag anchor". ExtendSelectionHighlightTo replaces it with the
        /// first x it receives, HideSelectionHighlight restores it, and IsSelectionHighlighted
        /// requires it to be above 0.
        /// </summary>
        public double DragStartPosition { get; set; } = -1.0;

        /// <summary>
        /// Holds the tool that handles the application logic of what can be done when a
        /// mouse down/mouse up/mouse move/etc is registered.
        /// </summary>
        public IMagPlotTool Tool { get; set; }

        /// <summary>
        /// Number of pixels the hairline overlaps at the top/bottom edges
        /// </summary>
        public double HairlineCursorOverlap { get; set; }

        /// <summary>
        /// Provides the data context with an expected concrete type of view model
        /// </summary>
        public IMagPlotPresentationModelBase Model
        {
            // A null DataContext yields null here. A DataContext of any other type makes the cast
            // throw.
            get { return (IMagPlotPresentationModelBase) DataContext; }
            set
            {
                DataContext = value;
                // Setting Model through this property keeps the tool's model in step with the
                // DataContext. Assigning DataContext directly would bypass the tool.
                Tool.Model = value;
            }
        }

        public HairlineCursor HairlineCursor { get; set; }

        #endregion

        /// <summary>
        /// Explicit implementation so tools can read and change the mouse cursor shown over this
        /// layer.
        /// </summary>
        Cursor IMagPlotToolClient.Cursor
        {
            get { return Cursor; }
            set { Cursor = value; }
        }

        /// <summary>
        /// Drops the existing highlight together with its context menu. The SelectionHighlight
        /// getter then builds a new one, whose Analyze and Mark target items reflect the model's
        /// current visibility settings.
        /// </summary>
        public void UpdateLicensedUi()
        {
            if (_selectionHighlight != null)
            {
                _selectionHighlight.ContextMenu.Items.Clear();
                _selectionHighlight.ContextMenu = null;
                ControlHolder.Children.Remove(_selectionHighlight);
                _selectionHighlight = null;
            }
        }

        #region Selection Highlight Element

        private MagPlotSelectionControl _selectionHighlight;

        /// <summary>
        /// Lazy accessor. Reading it when no highlight exists runs CreateSelectionHighlight, which
        /// adds the new control to ControlHolder.
        /// </summary>
        protected MagPlotSelectionControl SelectionHighlight
        {
            get
            {
                if (_selectionHighlight == null)
                    CreateSelectionHighlight();
                return _selectionHighlight;
            }
            set { _selectionHighlight = value; }
        }

        #endregion

        #region Hairline Cursor Related

        public void ShowHairlineCursor()
        {
            // The cross cursor is shown only while the playback head is on. Otherwise the normal
            // arrow is used.
            if (HairlineCursor.ShowPlaybackHead)
                Cursor = Cursors.Cross;
            else
                Cursor = Cursors.Arrow;
            HairlineCursor.Visibility = Visibility.Visible;
        }

        public void UpdateHairlineCursorLabel()
        {
            SetHairlineCursorLabel(HairlineCursor.Position.X);
        }

        /// <summary>
        /// Moves only horizontally: the hairline keeps its current Y.
        /// </summary>
        public void MoveHairlineCursorTo(double xPosition)
        {
            var tgtPos = new Point(xPosition, HairlineCursor.Position.Y);
            MoveHairlineCursorTo(tgtPos);
        }

        public void HideHairlineCursor()
        {
            HairlineCursor.Visibility = Visibility.Hidden;
        }

        #endregion

        private void MagPlotControlPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing refreshes the hairline bounds from the new panel size. It also redraws the
            // highlight from the model's range, so the highlight keeps covering the same time span
            // rather than the same pixels.
            UpdateHairlineCursor();
            UpdateHighlightFromSelection();
        }

        //Playhead Menu Handlers
        private void TogglePlayhead(bool? isOn)
        {
            // A null value from the command is treated as false, which turns the playback head
            // off.
            HairlineCursor.ShowPlaybackHead = isOn.GetValueOrDefault();
        }

        private void SubscribeToControlHolderEvents()
        {
            // All input comes from ControlHolder rather than the UserControl, so positions taken
            // relative to ControlHolder line up with the hairline and highlight placed inside it.
            ControlHolder.MouseEnter += controlHolder_MouseEnter;
            ControlHolder.MouseLeave += controlHolder_MouseLeave;
            ControlHolder.MouseMove += controlHolder_MouseMove;
            ControlHolder.PreviewMouseWheel += controlHolder_PreviewMouseWheel;
            ControlHolder.PreviewMouseRightButtonUp += controlHolder_PreviewMouseRightButtonUp;
            ControlHolder.PreviewMouseLeftButtonDown += controlHolder_PreviewMouseLeftButtonDown;
            ControlHolder.PreviewMouseLeftButtonUp += controlHolder_PreviewMouseLeftButtonUp;
            ControlHolder.PreviewKeyDown += controlHolder_PreviewKeyDown;
            ControlHolder.PreviewKeyUp += controlHolder_PreviewKeyUp;
        }

        public void controlHolder_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tool.PreviewMouseRightButtonUp(sender, e);
        }

        public virtual void controlHolder_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Tool.PreviewKeyUp(sender, e);
        }

        public virtual void controlHolder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Tool.PreviewMouseLeftButtonDown(sender, e);
        }

        public void controlHolder_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Tool.PreviewKeyDown(sender, e);
        }

        public void controlHolder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Tool.PreviewMouseWheel(sender, e);
        }

        public void controlHolder_MouseEnter(object sender, MouseEventArgs evArgs)
        {
            Tool.MouseEnter(sender, evArgs);
        }

        public void controlHolder_MouseMove(object sender, MouseEventArgs evArgs)
        {
            // The tool may move or resize the highlight during this call, so the model is synced
            // only afterwards.
            Tool.MouseMove(sender, evArgs);

            // Only going to update the model if we are actually moving and highlight exists
            // Do this here because we should have the latest and greatest hairline information
            UpdateSelectionFromHighlight();
        }

        public void controlHolder_MouseLeave(object sender, MouseEventArgs evArgs)
        {
            Tool.MouseLeave(sender, evArgs);
        }

        private void CreateHairlineCursor()
        {
            // Built once. Later code reuses this instance and only updates its position, bounds
            // and label.
            HairlineCursor = new HairlineCursor();
            // HairlineCursor is vertical orientation.
            HairlineCursor.SetValue(DragCanvas.CanBeDraggedProperty, false);
            // Info starts hidden until SetHairlineCursorLabel finds data under the cursor.
            HairlineCursor.HideInfo();
            ControlHolder.Children.Add(HairlineCursor);
        }

        public void MoveHairlineCursor(MouseEventArgs e)
        {
            // The position is taken relative to ControlHolder so that it matches the hairline's
            // coordinate space.
            Point pos = e.MouseDevice.GetPosition(ControlHolder);
            MoveHairlineCursorTo(pos);
            if (autosyncToHairlineCursor)
            {
                // Example: X 400 on an 800-pixel-wide panel selects point 0.5.
                Model.SelectPoint(pos.X /ControlHolder.ActualWidth);
            }
        }

        private void MoveHairlineCursorTo(Point position)
        {
            // Adjustments due to dealing with a vertical line but rotating it horizontal.
            UpdateHairlineCursor(position);
            // The label is recomputed from the same X, so the displayed time matches where the
            // line is drawn.
            SetHairlineCursorLabel(position.X);
        }

        private void UpdateHairlineCursor()
        {
            // Reapplies the current position, which refreshes the size and limits after a resize
            // without moving the line.
            UpdateHairlineCursor(HairlineCursor.Position);
        }

        private void UpdateHairlineCursor(Point position)
        {
            // Adjustments due to dealing with a vertical line but rotating it horizontal.
            HairlineCursor.Height = ControlHolder.ActualHeight + 10;
            // The limits come from ControlHolder's current size. MinY is negative so the line can
            // extend HairlineCursorOverlap pixels above the top edge.
            HairlineCursor.MaxX = ControlHolder.ActualWidth;
            HairlineCursor.MaxY = ControlHolder.ActualHeight;
            HairlineCursor.MinY = -HairlineCursorOverlap;
            HairlineCursor.Position = position;
        }

        protected virtual void SetHairlineCursorLabel(double mouseX)
        {
            // Time and gap lookups run only while the playback head is shown. Otherwise the label
            // is left as it is.
            if (!HairlineCursor.ShowPlaybackHead)
                return;

            double musedown = ControlHolder.ActualWidth;
            // A zero width (before layout) forces every fraction to 0 instead of dividing by zero.
            // Example: mouseX 200 on an 800-pixel panel gives 0.25.
            double clickProportion = musedown == 0 ? 0 : mouseX/musedown;
            // clickTime could be subsequently updated.
            DateTime clickTime = Model.Timeline.CalcTime(clickProportion, true);

            // A window of 2 pixels on either side is checked for a gap, so a narrow gap under the
            // cursor is still found. At 200 of 800 pixels the window is 0.2475 to 0.2525.
            double leftPortion = musedown == 0 ? 0 : (mouseX - 2)/musedown;
            double rightPortion = musedown == 0 ? 0 : (mouseX + 2)/musedown;

            // A gap takes priority. Chunk data is looked up only when no gap lies in that window.
            TimeSegment gap = Model.Timeline.FindGapAt(leftPortion, rightPortion);
            if (gap != null)
            {
                // Yes; we are hovering over a gap.
                HairlineCursor.ShowGap(gap);
            }
            else
            {
                Chunk foundChunk = Model.Chunker.FindChunkAtTime(clickTime);
                if (foundChunk != null)
                {
                    HairlineCursor.Time = clickTime;
                    HairlineCursor.ShowInfo();
                    // The main series is picked from the mag's structure and passed on so it can
                    // be shown alongside the full series list.
                    AnalysisSeries mainSeries = Model.SeriesController.GetMainSeries(Model.Mag.Structure);
                    ShowSeriesDataInHairlineCursor(foundChunk, mainSeries);
                }
                else
                {
                    HairlineCursor.HideInfo();
                }
            }
        }

        protected virtual void ShowSeriesDataInHairlineCursor(Chunk foundChunk, AnalysisSeries mainSeries)
        {
            // Subclasses can override this method to show different series data while keeping the
            // gap and chunk lookup in SetHairlineCursorLabel.
            HairlineCursor.ShowSeriesData(foundChunk, Model.SeriesList, mainSeries, Model.Mag.MainAltimeterSlotId,
                                          Model.Mag.MainDepthSensorSlotId);

        }

        public virtual void controlHolder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Focus moves to ControlHolder on each left click so that its PreviewKeyDown and
            // PreviewKeyUp handlers receive the keys that follow.
            Keyboard.Focus(ControlHolder);
            Tool.PreviewMouseLeftButtonUp(sender, e);
        }

        #region Control change logic

        public void ApplyChangeToScaleY(double delta, double sensitivity = 1.0)
        {
            // Example: a delta of 0.2 with sensitivity 0.5 becomes 0.1 before it is applied.
            delta *= sensitivity;

            // When the model ignores series selection, every series is changed. Otherwise only the
            // selected series are. Either way OnSeriesChanged is raised afterwards.
            if (Model.IgnoreSeriesSelection)
            {
                Model.SeriesSelectorPresentationModel.DeltaScaleAllSeries(delta);
            }
            else
            {
                Model.SeriesSelectorPresentationModel.DeltaScaleSelectedSeries(delta);
            }
            Model.OnSeriesChanged();
        }

        public void ApplyChangeToShiftY(double dy, double sensitivity = 1.0)
        {
            dy *= sensitivity;

            // The pixel delta is converted to a fraction of the layer height. Example: 20 pixels
            // on a 400-pixel layer gives 0.05, and the height is passed as well.
            var dy2 = dy/ActualHeight;
            // Drags too small to count as non-zero return early, so they raise no series change
            // notification.
            if (dy2.VirtuallyEquals(0, 1L)) return;

            if (Model.IgnoreSeriesSelection)
            {
                Model.SeriesSelectorPresentationModel.DeltaShiftYAllSeries(dy2, ActualHeight);
            }
            else
            {
                Model.SeriesSelectorPresentationModel.DeltaShiftYSelectedSeries(dy2, ActualHeight);
            }
            Model.OnSeriesChanged();
        }

        /// <summary>
        /// Loaded from the MagPlot.ShiftFactor app setting in the constructor.
        /// </summary>
        protected double ShiftFactor;

        public void ApplyChangeToShiftX(double delta, double sensitivity = 1.0)
        {
            delta *= sensitivity;
            // The sign is inverted and the delta scaled. Example: a delta of 0.1 with sensitivity
            // 1 and factor 2 becomes -0.2 before ShiftSelection.
            delta *= -1.0*ShiftFactor;

            Model.ShiftSelection(delta);
        }

        public void ApplyChangeToScaleX(double delta, double sensitivity = 1.0)
        {
            delta *= sensitivity;
            // The delta is turned into a multiplier around 1. Example: 0.1 gives a scale of 1.1
            // and -0.1 gives 0.9.
            double scale = 1.0 + delta;

            Model.ChangeTimeScale(scale);
        }

        #endregion

        protected void ToggleTimelineSpan_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowTimelineSpan = !Model.ShowTimelineSpan;
        }

        private void AddMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            (Model as IMagPlotPresentationModel)?.AddMarkerAtTimelinePosition(ContextMenuPosition.X/ControlHolder.ActualWidth, false);
        }

        private void AddLaybackMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The fraction of the width at the menu position is converted to a time on the
            // timeline. That time and two fixed values form the value object passed to the
            // distance window command.
            double timelinePosition = (ContextMenuPosition.X/ControlHolder.ActualWidth);
            var vo = new LaybackChangeVO(Model.Timeline.CalcTime(timelinePosition, true), 10.0, 0);

            ViewCommands.ShowLaybackDistanceWindowCommand.Execute(vo);
        }

        private void AddLineMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            (Model as IMagPlotPresentationModel)?.CreateNewSurveyLine();
        }

        protected void TogglePlaybackHeadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Toggle value through command
            ViewCommands.TogglePlaybackHeadCommand.Execute(!HairlineCursor.ShowPlaybackHead);
        }

        protected virtual void CreateSelectionHighlight()
        {
            // Assigned through the property setter before anything reads SelectionHighlight, so
            // the getter's lazy creation does not run again while this method builds the control.
            // The fill is yellow with alpha 64 of 255, so the plot shows through it.
            SelectionHighlight = new MagPlotSelectionControl
                                     {
                                         Background = new SolidColorBrush(Color.FromArgb(64, 255, 255, 0)),
                                         Visibility = Visibility.Hidden,
                                         Height = ActualHeight
                                     };
            // Freezing makes the brush unchangeable.
            SelectionHighlight.Background.Freeze();
            SelectionHighlight.SetValue(Canvas.TopProperty, 0.0);

            SelectionHighlight.ContextMenu = new ContextMenu();

            var menuDelete = new MenuItem {Header = "_Delete"};
            menuDelete.Click += menuDelete_Click;
            SelectionHighlight.ContextMenu.Items.Add(menuDelete);

            SelectionHighlight.ContextMenu.Items.Add(new Separator());

            var menuZoom = new MenuItem {Header = "_Zoom"};
            menuZoom.Click += menuZoom_Click;
            SelectionHighlight.ContextMenu.Items.Add(menuZoom);

            SelectionHighlight.ContextMenu.Items.Add(new Separator());

            var menuUndelete = new MenuItem {Header = "_Undelete"};
            menuUndelete.Click += menuUndelete_Click;
            SelectionHighlight.ContextMenu.Items.Add(menuUndelete);

            var menuUndeleteAll = new MenuItem {Header = "Undelete _All"};
            menuUndeleteAll.Click += menuUndeleteAll_Click;
            SelectionHighlight.ContextMenu.Items.Add(menuUndeleteAll);

            SelectionHighlight.ContextMenu.Items.Add(new Separator());

            var menuAddSurveyLine = new MenuItem {Header = "_Mark Line Here"};
            menuAddSurveyLine.Click += menuAddSurveyLine_Click;
            SelectionHighlight.ContextMenu.Items.Add(menuAddSurveyLine);

            // The Analyze and Mark target items exist only if the model's visibility settings
            // allow them at creation time. UpdateLicensedUi discards the highlight so that it is
            // rebuilt with current settings.
            if (Model.TargetAnalysisUiVisibility == Visibility.Visible)
            {
                var menuAnalyze = CreateAnalyzeMenuItem();
                SelectionHighlight.ContextMenu.Items.Add(menuAnalyze);
            }

            if (Model.TargetMarkerUiVisibility == Visibility.Visible)
            {
                var menuAddTarget = CreateTargetMenuItem();
                SelectionHighlight.ContextMenu.Items.Add(menuAddTarget);
            }

            ControlHolder.Children.Add(SelectionHighlight);
        }

        private MenuItem CreateAnalyzeMenuItem()
        {
            var menuAnalyze = new MenuItem {Header = "Analyze"};
            menuAnalyze.Icon = new Image()
                                   {
                                       Source = new BitmapImage(new Uri("pack://application:,,,/Views;component/Shared/images/funnel.png"))
                                   };
            menuAnalyze.Click += menuAnalyze_Click;
            return menuAnalyze;

        }
        private MenuItem CreateTargetMenuItem()
        {
            var menuAddTarget = new MenuItem { Header = "Mark target here" };
            menuAddTarget.Icon = new TextBlock
            {
                Text = "±",
                FontFamily = new FontFamily("WingDings"),
                FontSize = 20.0,
                TextAlignment = TextAlignment.Center
            };
            // Does the same as AddTargetMenuItem_Click, adding a target through the model.
            menuAddTarget.Click += menuTarget_Click;
            return menuAddTarget;
        }

        private void menuAddSurveyLine_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a visible, non-empty highlight. The model range is refreshed
            // from the highlight before its start and end are copied into the new line.
            if (IsSelectionHighlighted())
            {
                UpdateSelectionFromHighlight();
                var tgtLine = new SurveyLineVO(-1, "Line", Model.HighlitSelectionRange.Start, Model.HighlitSelectionRange.End);
                ViewCommands.ShowChangeSurveyLineDialogCommand.Execute(tgtLine);
            }
        }


        protected void menuTarget_Click(object sender, RoutedEventArgs e)
        {
            Model.AddTarget();
        }

        protected void menuDeselect_Click(object sender, RoutedEventArgs e)
        {
            HideSelectionHighlight();
        }

        protected void menuUndeleteAll_Click(object sender, RoutedEventArgs e)
        {
            Model.UnhideAll();
            HideSelectionHighlight();
        }

        protected void menuUndelete_Click(object sender, RoutedEventArgs e)
        {
            // With a highlight, only the highlighted range is unhidden. Without one, the model's
            // last delete is undone instead.
            if (IsSelectionHighlighted())
            {
                UndeleteHighlighted();
                HideSelectionHighlight();
            }
            else
                Model.UndoDelete();
        }

        protected void menuZoom_Click(object sender, RoutedEventArgs e)
        {
            // Zooms first and then clears the highlight, whose pixel range would no longer match
            // after the zoom.
            Model.ZoomToSelected();
            HideSelectionHighlight();
        }

        protected void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteHighlighted();
            HideSelectionHighlight();
        }

        protected void menuAnalyze_Click(object sender, RoutedEventArgs e)
        {
            Model.AnalyzeSelected();
        }

        public void StartDraggingSelectionHighlight()
        {
            // The drag starts as a 1-pixel-wide strip at the last mouse X, covering the full
            // height just below the top edge.
            DragStartPosition = LastMousePosition.X;
            SelectionHighlight.SetValue(Canvas.LeftProperty, DragStartPosition);
            SelectionHighlight.SetValue(Canvas.TopProperty, 1.0);
            SelectionHighlight.Width = 1.0;
            SelectionHighlight.Height = ActualHeight;
            SelectionHighlight.Visibility = Visibility.Visible;
        }

        public void ExtendSelectionHighlightTo(double x)
        {
            // If no drag was started, the current x becomes the anchor, so the first call gives a
            // zero-width highlight.
            if (DragStartPosition == -1.0)
            {
                DragStartPosition = x;
            }
            // The anchor and x can be in either order. Example: anchor 300 and x 120 give a left
            // edge of 120 and a width of 180.
            SelectionHighlight.SetValue(Canvas.LeftProperty, Math.Min(DragStartPosition, x));
            SelectionHighlight.SetValue(Canvas.TopProperty, 1.0);
            SelectionHighlight.Width = Math.Abs(x - DragStartPosition);
            SelectionHighlight.Height = ActualHeight;

            // Only going to update the model if we are actually moving and highlight exists
            UpdateSelectionFromHighlight();

            // Adding support for using hairline cursor for NowMode waypoints.
            // Slightly hacky as it's coupled with UpdateSelectionFromHighlight()
            if (autosyncToHairlineCursor)
            {
                // With autosync on, the point at x is selected as well, after the range has been
                // sent to the model.
                SelectPoint(x);
            }
        }

        public void DeleteHighlighted()
        {
            // Show a wait cursor while the deletes are being processed
            Cursor existingCursor = Cursor;
            // The previous cursor is saved and restored after the delete. The highlight is synced
            // first so the model deletes exactly the range the user sees.
            Cursor = Cursors.Wait;
            // Make sure the selection hasn't gone awry before deleting
            UpdateSelectionFromHighlight();
            Model.DeleteSelected();
            Cursor = existingCursor;
        }

        public void UndeleteHighlighted()
        {
            // Show a wait cursor while the undeletes are being processed
            Cursor existingCursor = Cursor;
            // Mirrors DeleteHighlighted: wait cursor, sync the range, unhide, then restore the
            // cursor.
            Cursor = Cursors.Wait;
            // Make sure the selection hasn't gone awry before undeleting
            UpdateSelectionFromHighlight();
            Model.UnhideSelected();
            Cursor = existingCursor;
        }

        private void UpdateSelectionFromHighlight()
        {
            if (IsSelectionHighlighted())
            {
                // highlight exists so provide coordinates to model
                var dxStart = (double) SelectionHighlight.GetValue(Canvas.LeftProperty);
                // The end uses the highlight's laid-out width. The model receives both pixel edges
                // and the layer width to turn them into a range.
                double dxEnd = dxStart + SelectionHighlight.ActualWidth;
                Model.SelectRange(dxStart, dxEnd, ActualWidth);
            }
        }

        private void UpdateHighlightFromSelection()
        {
            // Only an existing, visible, non-empty highlight is redrawn. A hidden highlight stays
            // hidden even if the model holds a range.
            if (IsSelectionHighlighted())
            {
                // Have a potential selection range
                // so update the highlight, if it exists

                // GetSelectionRange might make changes to entities with a select range.
                // Such as adjusting a selected survey line after receiving an external change.
                // We would want to be highlighting the changed selected range.

                double dxStart;
                double dxEnd;
                // The model returns pixel edges for the current width, which may differ from the
                // width the range was set at.
                Model.GetSelectionRange(ActualWidth, out dxStart, out dxEnd);
                // item in model may have been modified, get the updated range values

                SelectionHighlight.SetValue(Canvas.TopProperty, 1.0);
                SelectionHighlight.SetValue(Canvas.LeftProperty, dxStart);
                SelectionHighlight.Width = dxEnd - dxStart;
                SelectionHighlight.Height = ActualHeight;
            }
        }

        public void HideSelectionHighlight()
        {
            // Resets the drag anchor and clears the model's highlighted range, so later syncs and
            // IsSelectionHighlighted see no selection.
            DragStartPosition = -1.0f;
            SelectionHighlight.Visibility = Visibility.Hidden;
            Model.HighlitSelectionRange = null;
        }

        public bool IsSelectionHighlighted()
        {
            // All three must hold: a drag anchor above 0, a visible highlight and a laid-out width
            // above 0. An anchor exactly at x = 0 therefore counts as no highlight.
            return DragStartPosition > 0.0f && SelectionHighlight.IsVisible && SelectionHighlight.ActualWidth > 0.0f;
        }

        public void SelectPoint(double xPosition)
        {
            // Converts pixels to a width fraction. Example: 200 on an 800-pixel layer selects
            // 0.25.
            Model.SelectPoint(xPosition / ActualWidth);
        }

        private void AddTargetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.AddTarget();
        }

        private void ShiftDragWarning_OnClick(object sender, RoutedEventArgs e)
        {
            // Saved at once, so the warning stays off in later sessions. The PropertyChanged
            // handler then also runs UpdateWarningVisibility.
            UserSettings.Default.ShowShiftDragWarning = false;
            UserSettings.Default.Save();
            ShiftDragWarning.Visibility = Visibility.Hidden;
        }

        private void MagPlotControlLayer_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWarningVisibility();
        }

        private void UserSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowShiftDragWarning")
            {
                UpdateWarningVisibility();
            }
        }

        private void UpdateWarningVisibility()
        {
            try
            {
                // The warning shows only when the user setting is on and the model is not in
                // NowMode. If Model is still null or of another type, the exception is swallowed
                // and the banner is left unchanged.
                if (UserSettings.Default.ShowShiftDragWarning && !Model.IsNowMode)
                {
                    ShiftDragWarning.Visibility = Visibility.Visible;
                }
                else
                {
                    ShiftDragWarning.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }
    }
}
