/*
 * Hosts an overview strip whose selection indicator, markers, time scale and gaps live on panels
 * inside controlHolder. It converts between pixel positions there and relative positions
 * (fractions of controlHolder.ActualWidth) exchanged with the presentation model held in
 * DataContext. The model pushes relative positions into UpdateSelectionIndicator and
 * UpdateNowIndicator, which scale them by the current width. Mouse input flows the other way: the
 * press records the indicator's pixel bounds, and the release compares them with the new ones and
 * either selects a point or reports a changed range. Resizing the indicator reports a range too,
 * and Now mode hides the indicator until it is left again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Views.Shared;
using System.Windows.Input;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Overview
{
    public partial class OverviewView : UserControl, IOverviewView
    {
        /// <summary>
        /// These brushes are looked up and frozen in the constructor. The sampling and not-sampling
        /// brushes colour the Now indicator depending on whether the model's Mag is sampling.
        /// </summary>
        Brush? NowModeBrush;
        Brush? NowModeSamplingBrush;
        Brush? NowModeNotSamplingBrush;

        #region Fields


        /// <summary>
        /// Pixel bounds of the selection indicator captured on mouse press, compared on release to
        /// tell a click from a drag or resize.
        /// </summary>
        double OriginalEndPos;
        double OriginalStartPos;


        #endregion


        #region Properties

        /// <summary>
        /// Created by CreateSelectionIndicator and added to controlHolder; the show and hide
        /// methods create it again if it is null.
        /// </summary>
        public SelectionIndicator SelectionIndicator { get; set; }

        public IOverviewPresentationModel Model
        {
            // Returns null when DataContext is not an IOverviewPresentationModel, so every member
            // that calls into Model needs it set first.
            get { return DataContext as IOverviewPresentationModel; }
            set { DataContext = value; }
        }
        #endregion
        #region Constructor
        public OverviewView()
        {
            InitializeComponent();
            // Creating the indicator here puts it in controlHolder before any update call. Its
            // height comes from ActualHeight, which is zero before the first layout pass, so
            // ShowSelectionIndicator sets the height again.
            CreateSelectionIndicator();            
            

            // The preview press handler records the indicator's bounds and the preview release
            // handler compares against them, so both must stay attached as a pair.
            controlHolder.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(controlHolder_PreviewMouseLeftButtonUp);
            controlHolder.Drop += new DragEventHandler(controlHolder_Drop);
            controlHolder.PreviewDrop += new DragEventHandler(controlHolder_PreviewDrop);
            controlHolder.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(controlHolder_PreviewMouseLeftButtonDown);
            controlHolder.MouseLeftButtonDown += new MouseButtonEventHandler(controlHolder_MouseLeftButtonDown);

            // TryFindResource returns null for a missing key; the Freeze calls below need each of
            // these three keys to resolve to a brush.
            NowModeBrush = (Brush)TryFindResource("NowModeBrush");
            NowModeSamplingBrush = (Brush)TryFindResource("NowModeSamplingBrush");
            NowModeNotSamplingBrush = (Brush)TryFindResource("NowModeNotSamplingBrush");

            // Frozen brushes are read-only, so each assignment to NowIndicator.Fill reuses the
            // same unchanging object.
            NowModeBrush.Freeze();
            NowModeSamplingBrush.Freeze();
            NowModeNotSamplingBrush.Freeze();
        }
        #endregion

        #region Interface implementation
           
        #region IRulerControl Members

        /// <summary>
        /// Returns a panel for the markers.
        /// </summary>
        public Panel MarkerLayer
        {
            get { return markerLayer; }
        }

        /// <summary>
        /// Returns a panel for the time scale.
        /// </summary>
        public Panel TimeScaleLayer
        {
            get { return timeScaleLayer; }
        }
        /// <summary>
        /// Returns a panel for the gap indicator.
        /// </summary>
        public Panel GapMarkerLayer
        {
            get { return gapMarkerLayer; }
        }

        #endregion
        #region IMultiSelectionControl Members


        /// <summary>
        /// Updates the selection indicator.
        /// </summary>
        /// <param name="relStartPosition"></param>
        /// <param name="relEndPosition"></param>
        public void UpdateSelectionIndicator(double relStartPosition, double relEndPosition)
        {
            ShowSelectionIndicator();

            double left;
            double width;

            // Relative positions are scaled to pixels; with a width of 500, 0.2 and 0.6 give left
            // 100 and width 200. Math.Abs keeps the width positive if the end lies before the
            // start.
            left = relStartPosition * controlHolder.ActualWidth;
            width = Math.Abs(relEndPosition * controlHolder.ActualWidth - left);

            // While the user drags the indicator, model updates leave it alone so it keeps
            // following the mouse. A width below 1 pixel is raised to 1 so the indicator stays
            // visible.
            if (controlHolder.ElementBeingDragged != SelectionIndicator)
            {
                SelectionIndicator.ChangePosition(left, Math.Max(1, width));
            }

        }

        #endregion
        #endregion
        #region Now Action
        /// <summary>
        /// Updates the Now indicator position and color given the position of the CurrentTime in relative coordinates of the overview control itself.
        /// </summary>
        /// <param name="relStartPosition">Current Time (or start time if selection is made) relative to this overview control</param>
        /// <param name="relEndPosition">Current Time (or end time if selection is made) relative to this overview control</param>
        public void UpdateNowIndicator(double relStartPosition, double relEndPosition)
        {
            // Only the width and fill are set here, not the position; with a width of 400, 0.25
            // and 0.5 give 100 pixels.
            double startPosition = (relStartPosition * controlHolder.ActualWidth);
            double endPosition = (relEndPosition * controlHolder.ActualWidth);

            NowIndicator.Width = Math.Abs(endPosition - startPosition);
            NowIndicator.Fill = Model.Mag.IsSampling ? NowModeSamplingBrush : NowModeNotSamplingBrush;
        }

        public void EnterNowMode()
        {
            HideSelectionIndicator();
        }
        public void ExitNowMode()
        {
            ShowSelectionIndicator();
        }

        #endregion 

        #region Control Event Handlers
        void controlHolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement elementBeingDragged = controlHolder.ElementBeingDragged;
        }
        void controlHolder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Canvas.Left plus the rendered width gives the indicator's pixel span before the
            // press.
            OriginalStartPos = (double)SelectionIndicator.GetValue(Canvas.LeftProperty);
            OriginalEndPos = OriginalStartPos + SelectionIndicator.ActualWidth;
        }
        void controlHolder_PreviewDrop(object sender, DragEventArgs e)
        {
            UIElement elementDropped = controlHolder.ElementBeingDragged;
        }
        void controlHolder_Drop(object sender, DragEventArgs e)
        {
            UIElement elementDropped = controlHolder.ElementBeingDragged;
        }
        void controlHolder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            double StartPos = (double)SelectionIndicator.GetValue(Canvas.LeftProperty);
            double EndPos = StartPos + SelectionIndicator.ActualWidth;

            // A move of less than one pixel at both edges counts as a click, which selects the
            // point under the mouse. Bounds of 100–200 before and 100.4–200.4 after make a click,
            // while 100–230 reports a new range.
            if (Math.Abs(OriginalStartPos - StartPos) < 1 && Math.Abs(OriginalEndPos - EndPos) < 1)
            {
                SelectPoint(e.GetPosition(controlHolder).X);
            }
            else
            {
                ChangeSelection(StartPos, EndPos);
            }
        }

        #region Selection

        void SelectPoint(double xPosition)
        {            
            // Converts a pixel x into a fraction of the width; 150 of 600 gives 0.25.
            Model.SelectPoint(xPosition / controlHolder.ActualWidth);
        }

        void ShiftSelection(double EndPosition)
        {
            // Clamping to the right edge keeps the fraction passed to the model from exceeding 1.
            EndPosition = Math.Min(controlHolder.ActualWidth, EndPosition);


            double relativeEndPosition = EndPosition / controlHolder.ActualWidth;

            Model.ShiftSelection(relativeEndPosition);
        }

        public void ShowSelectionIndicator()
        {
            if (SelectionIndicator == null)
            {
                CreateSelectionIndicator();
            }

            // The height is refreshed on every show because controlHolder may have been laid out
            // or resized since the indicator was created.
            SelectionIndicator.Height = controlHolder.ActualHeight;
            SelectionIndicator.Visibility = Visibility.Visible;
        }

        public void HideSelectionIndicator()
        {            
            if (SelectionIndicator == null)
            {
                CreateSelectionIndicator();
            }
            // Hidden keeps the indicator's layout space, unlike Collapsed.
            SelectionIndicator.Visibility = Visibility.Hidden;
        }

        void CreateSelectionIndicator()
        {
            if (SelectionIndicator == null)
            {
                SelectionIndicator = new SelectionIndicator();

                // Resizing the indicator calls OnSelectionResized, which reports the new range to
                // the model.
                SelectionIndicator.SelectionResized = OnSelectionResized;

                // Marking it draggable lets controlHolder move it; during that drag it is the
                // ElementBeingDragged checked in UpdateSelectionIndicator.
                SelectionIndicator.SetValue(DragCanvas.CanBeDraggedProperty, true);
                SelectionIndicator.Height = controlHolder.ActualHeight;

                controlHolder.Children.Add(SelectionIndicator);
            }
        }

        private void OnSelectionResized(object sender, EventArgs args)
        {
            double StartPos = (double)SelectionIndicator.GetValue(Canvas.LeftProperty);
            double EndPos = StartPos + SelectionIndicator.ActualWidth;

           ChangeSelection(StartPos, EndPos);

           
        }

        /// <summary>
        /// Both ends are clamped to the visible width before conversion; with a width of 800, a
        /// start of -20 and an end of 900 become 0 and 800, giving 0 and 1.
        /// </summary>
        void ChangeSelection(double startPosition, double endPosition)
        {
            startPosition = Math.Max(0, startPosition);
            endPosition = Math.Min(controlHolder.ActualWidth, endPosition);

            double relativeEndPosition = endPosition / controlHolder.ActualWidth;
            double relativeStartPosition = startPosition / controlHolder.ActualWidth;

            Model.ChangeSelection(relativeStartPosition, relativeEndPosition);            
        }


        #endregion


        #region Configure Display

        private void ShowMarkersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A null setting stays null; otherwise the flag is flipped. ShowTargets below is a
            // plain boolean toggle.
            Model.ShowMarkers = Model.ShowMarkers == null ? null : !Model.ShowMarkers;
        }

        private void ShowGapsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowGaps = Model.ShowGaps == null ? null : !Model.ShowGaps;
        }

        private void ShowLinesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowLineMarkers = Model.ShowLineMarkers == null ? null : !Model.ShowLineMarkers;
        }

        private void ShowTargetsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowTargets = !Model.ShowTargets;
        }
        #endregion

        #endregion
    }
}
