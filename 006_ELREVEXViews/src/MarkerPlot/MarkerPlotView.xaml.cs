/*
 * Renders the marker strip: marker, survey-line and target controls are placed on the MarkerLayer
 * canvas at relative position times canvas width. The controls come from three factories, and
 * ClearMarkers calls DisuseAll on all of them before emptying the canvas. Mouse input feeds the
 * presentation model: Ctrl+left click adds a marker at once, and the right-click menu adds a
 * marker or a survey line. Dragging with the left button publishes point selection, and dropping a
 * marker moves it after the user confirms. Because positions are pixel values, any size change
 * triggers a full redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;

namespace ELREVEX.Views.MarkerPlot
{
  public partial class MarkerPlotView : UserControl, IMarkerPlotView
  {
    // ReSharper disable once InconsistentNaming
    public static readonly DependencyProperty MarkerWellHeightProperty = DependencyProperty.Register(nameof(MarkerWellHeight), typeof(double), typeof(MarkerPlotView), new PropertyMetadata(12.0));

    /// <summary>
    /// Bindable marker-well height, defaulting to 12.
    /// </summary>
    public double MarkerWellHeight
    {
      get => (double)GetValue(MarkerWellHeightProperty);
      set => SetValue(MarkerWellHeightProperty, value);
    }
    /// <summary>
    /// Recorded relative to this whole view on each right-button release; AddMarkerMenuItem_Click
    /// divides its X by the MarkerLayer width.
    /// </summary>
    private Point ContextMenuPosition;
    public MarkerFactory<MarkerControl> MarkerControlFactory { get; set; }

    private Brush MarkerWellBrush;
    private Brush MarkerWellHighlightBrush;
    private MarkerFactory<LineMarkerControl> LineMarkerFactory;
    private MarkerFactory<TargetMarkerControl> TargetMarkerFactory;

    
    /// <summary>
    /// Exposes the canvas so the presentation model can use its width when placing a temporary
    /// marker.
    /// </summary>
    public MarkerCanvas MarkerHolder
    {
      get
      {
        return MarkerLayer;
      }
    }

    public MarkerPlotView()
    {
      InitializeComponent();
      SizeChanged += MarkerPlotView_SizeChanged;
      PreviewMouseMove += MarkerPlotView_PreviewMouseMove;
      MouseLeave += MarkerPlotView_MouseLeave;

      // Note: on PreviewMouseUp would break context menu
      PreviewMouseLeftButtonUp += MarkerPlotView_PreviewMouseLeftButtonUp;
      MarkerLayer.OnMarkerDrop += MarkerLayer_OnMarkerDrop;

      PreviewMouseRightButtonUp += MarkerPlotView_PreviewMouseRightButtonUp;

      // TryFindResource gives null when the key is missing, which leaves the well's Fill null when
      // highlighting changes.
      MarkerWellBrush = TryFindResource("MarkerWellBrush") as Brush;
      MarkerWellHighlightBrush = TryFindResource("MarkerWellHighlightBrush") as Brush;

      MarkerControlFactory = new MarkerFactory<MarkerControl>();
      LineMarkerFactory = new MarkerFactory<LineMarkerControl>();
      TargetMarkerFactory = new MarkerFactory<TargetMarkerControl>();
    }

    /// <summary>
    /// Backed by DataContext; null until the presentation model assigns itself, and the explicit
    /// cast throws if DataContext holds another type.
    /// </summary>
    public IMarkerPlotPresentationModel Model
    {
      get
      {
        return (IMarkerPlotPresentationModel)DataContext;
      }

      set
      {
        DataContext = value;
      }
    }

    /// <summary>
    /// Calls DisuseAll on every factory before removing all children; Draw relies on this to start
    /// from an empty layer.
    /// </summary>
    public void ClearMarkers()
    {
      MarkerControlFactory.DisuseAll();
      TargetMarkerFactory.DisuseAll();
      LineMarkerFactory.DisuseAll();
      MarkerLayer.Children.Clear();
    }

    /// <summary>
    /// Targets are not mirrored at the right edge; they are offset downward by half their own
    /// height.
    /// </summary>
    public TargetMarkerControl RenderTarget(TargetVO target, double relativePosition)
    {
      var screenPosition = relativePosition * MarkerLayer.ActualWidth;

      var mrkr = TargetMarkerFactory.GetMarker();
      mrkr.Reset();

      mrkr.TargetVo = target;
      mrkr.SetValue(Canvas.LeftProperty, screenPosition);
      mrkr.SetValue(Canvas.TopProperty, 0 + mrkr.Height / 2);
      MarkerLayer.Children.Add(mrkr);
      return mrkr;
    }

    /// <summary>
    /// Takes a control from the factory and Reset()s it. The group colour is turned into a frozen
    /// brush, which is read-only and may be shared across threads. The binding to the selected
    /// marker is set before the z-index check reads SelectedMarker.
    /// </summary>
    public MarkerControl RenderMarker(MarkerVO marker, double relativePosition)
    {
      var screenPosition = relativePosition * MarkerLayer.ActualWidth;
      var mrkr = MarkerControlFactory.GetMarker();
      mrkr.Reset();
      mrkr.Marker = marker;

      var brush = new SolidColorBrush(marker.GroupColor);
      brush.Freeze();
      mrkr.Foreground = brush;
      mrkr.FlagSize = Model.FlagSize;
      BindToSelectedMarker(mrkr);

      // Mirror the markers if they are going into the right edge of the MarkerHolder
      if ((MarkerLayer.ActualWidth - screenPosition) < 20)
      {
        // Example: on an 800-pixel layer, a marker at 790 is 10 pixels from the edge, which is
        // under 20, so it is flipped to point left.
        mrkr.RenderTransform = new ScaleTransform(-1, 1);
      }
      else
      {
        // Cleared explicitly so a flip set earlier on the same control does not persist.
        mrkr.RenderTransform = null;
      }

      mrkr.SetValue(Canvas.LeftProperty, screenPosition);
      mrkr.SetValue(Canvas.TopProperty, 0d);
      mrkr.Height = MarkerLayer.ActualHeight;
      // The selected marker, matched by MarkerNumber, gets z-index 200 so it draws above the
      // others at 0.
      Panel.SetZIndex(mrkr, mrkr.SelectedMarker.MarkerNumber == mrkr.Marker.MarkerNumber ? 200 : 0);
      MarkerLayer.Children.Add(mrkr);
      return mrkr;
    }

    /// <summary>
    /// Skips positions off the canvas: 1.1 on an 800-pixel layer gives 880 and nothing is drawn.
    /// Unlike RenderMarker, it calls no Reset and returns nothing.
    /// </summary>
    public void RenderLineMarker(SurveyLineVO surveyLine, double relativePosition, bool isStart)
    {
      var screenPosition = relativePosition * MarkerLayer.ActualWidth;
      if (!((screenPosition >= 0) && (screenPosition <= MarkerLayer.ActualWidth)))
      {
        return;
      }

      var mrkr = LineMarkerFactory.GetMarker();
      mrkr.IsStart = isStart;
      mrkr.SurveyLine = surveyLine;

      // Mirror the markers if they are going into the right edge of the MarkerHolder
      if ((MarkerLayer.ActualWidth - screenPosition) < 20)
      {
        mrkr.RenderTransform = new ScaleTransform(-1, 1);
        // The label's own layout flip cancels the control's render flip so its text still reads
        // left to right.
        mrkr.LineLabel.LayoutTransform = new ScaleTransform(-1, 1);
      }
      else
      {
        mrkr.RenderTransform = null;
        mrkr.LineLabel.LayoutTransform = null;
      }

      mrkr.SetValue(Canvas.LeftProperty, screenPosition);
      mrkr.SetValue(Canvas.TopProperty, 0d);
      mrkr.Height = MarkerLayer.ActualHeight;
      mrkr.FlagSize = Model.FlagSize;
      MarkerLayer.Children.Add(mrkr);
    }

    /// <summary>
    /// The position is stored before the checks so the menu handlers use this click's position. The
    /// menu opens only when the click's source is templated by a MarkerCanvas and a context menu
    /// exists.
    /// </summary>
    private void MarkerPlotView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      ContextMenuPosition = e.GetPosition(this);
      if ((e.OriginalSource as FrameworkElement)?.TemplatedParent is MarkerCanvas == false)
      {
        return;
      }

      if (MarkerWellHighlight.ContextMenu == null)
      {
        return;
      }

      MarkerWellHighlight.ContextMenu.IsOpen = true;
    }

    private void AddMarkerMenuItem_Click(object sender, RoutedEventArgs e)
    {
      Model.AddMarker(ContextMenuPosition.X / MarkerLayer.ActualWidth, false);
    }

    private void AddLineMarkerMenuItem_Click(object sender, RoutedEventArgs e)
    {
      Model.CreateNewSurveyLine();
    }

    /// <summary>
    /// Modifiers must equal Control exactly, so Ctrl+Shift does not add a marker.
    /// </summary>
    private void MarkerPlotView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        var relativePosition = e.GetPosition(MarkerHolder).X / MarkerHolder.ActualWidth;
        Model.AddMarker(relativePosition, true);
      }
    }

    /// <summary>
    /// Drops already cancelled are ignored, and drops on locked markers are cancelled. The X is
    /// clamped to 0..width-1 before conversion: on an 800-pixel layer, 900 becomes 799, a fraction
    /// of 0.99875. The marker moves only if the user confirms.
    /// </summary>
    private void MarkerLayer_OnMarkerDrop(object sender, MarkerDragEventArgs e)
    {
      if (e.Cancelled)
      {
        return;
      }

      var marker = e.Marker;

      if (marker.IsLocked)
      {
        // Cancel
        e.Cancelled = true;
        return;
      }

      var actualX = e.Position.X.Clamp(0, MarkerLayer.ActualWidth - 1);
      var newMarkerTime = Model.Timeline.CalcTime(actualX / MarkerLayer.ActualWidth);

      if (User.Ask(Question.MoveMarker) == false)
      {
        return;
      }

      marker.SetMarkerTime(newMarkerTime);
    }

    private void MarkerPlotView_MouseLeave(object sender, MouseEventArgs e)
    {
      HighlightMarkerWell(false);
    }

    private void HighlightMarkerWell(bool highlight)
    {
      MarkerWellHighlight.Fill = highlight ? MarkerWellHighlightBrush : MarkerWellBrush;
    }

    /// <summary>
    /// Highlights the well only when the hit test reaches MarkerWellHighlight itself. While the
    /// left button is held, the pointer is converted through MouseToMarkerPoint and published as a
    /// point selection.
    /// </summary>
    private void MarkerPlotView_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      var hitTest = VisualTreeHelper.HitTest(MarkerWellHighlight, e.GetPosition(this));
      HighlightMarkerWell((hitTest != null) && hitTest.VisualHit.Equals(MarkerWellHighlight));
      

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        var pos = MarkerLayer.MouseToMarkerPoint(e.GetPosition(MarkerLayer));

        var relativePosition = pos.X / MarkerLayer.ActualWidth;
        Model.NotifyPointSelectionChanged(relativePosition);
      }
    }

    /// <summary>
    /// Model may still be null if a resize arrives before the presentation model assigns itself.
    /// </summary>
    private void MarkerPlotView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Model?.Draw();
    }

    /// <summary>
    /// Two-way, so a selection made through the marker control is written back to
    /// ViewSelectionModel.SelectedMarker.
    /// </summary>
    private void BindToSelectedMarker(MarkerControl mc)
    {
      var selectedMarkerBinding = new Binding("SelectedMarker")
      {
        Source = Model.ViewSelectionModel,
        Mode = BindingMode.TwoWay
      };
      mc.SetBinding(MarkerControl.SelectedMarkerProperty, selectedMarkerBinding);
    }
  }
}
