/*
 * Lays out a split plot area where a now plot column and a selection plot column share width
 * through star-sized GridLengths, while a selector column sizes to the series selector. Load and
 * size changes are forwarded to the presentation model, whose Mag.IsSampling state decides whether
 * the now column keeps a 25 pixel floor. Double-clicking the splitter, dragging it, and a drag
 * gesture inside the now grid all change the split. The drag gesture is armed on left button down,
 * moves the split on each mouse move while both StartSuperDrag and AllowSuperDrag are true, and is
 * disarmed on button up or mouse leave.
 */
using System.Windows;
using System.Windows.Input;

namespace ELREVEX.Views.SplitPlot;

public partial class SplitPlotView : ISplitPlotView
{
  #region Construction and destruction ======================================

  public SplitPlotView()
  {
    InitializeComponent();

    SizeChanged += SplitPlotView_SizeChanged;
    Loaded += SplitPlotView_Loaded;
  }

  void SplitPlotView_Loaded(object sender, RoutedEventArgs e)
  {
    // On load the model gets a height change from 0 to NaN; later SizeChanged events report real
    // previous and new heights.
    Model.GraphHeightChanged(0, Double.NaN);
  }

  void SplitPlotView_SizeChanged(object sender, SizeChangedEventArgs e)
  {
    if (e.HeightChanged)
      Model.GraphHeightChanged(e.PreviousSize.Height, e.NewSize.Height);

    if (e.WidthChanged)
      Model.GraphWidthChanged(e.PreviousSize.Width, e.NewSize.Width);
  }

  #endregion

  #region Properties ========================================================

  public ISplitPlotPresentationModel Model
  {
    get => (ISplitPlotPresentationModel)DataContext;
    set => DataContext = value;
  }

  #endregion

  #region Public Methods ====================================================

  public void EnterSamplingMode()
  {
    // A 25 pixel floor keeps the now column visible while sampling; otherwise it may shrink to
    // nothing.
    NowPlotColumn.MinWidth = Model.Mag.IsSampling ? 25 : 0;

    // With zero or one reading the now plot takes the whole width.
    if (Model.Mag.MagReadings.Count <= 1)
    {
      MaximizeNowPlot();
      return;
    }

    // The 80/20 split is applied only when the now column is under a fifth of the selection
    // column, e.g. 50 and 400 give 0.125. The zero check avoids dividing by zero.
    if (SelectionPlotColumn.ActualWidth > 0 && (NowPlotColumn.ActualWidth / SelectionPlotColumn.ActualWidth) < 0.2)
    {
      SelectionPlotColumn.Width = new GridLength(0.8, GridUnitType.Star);
      NowPlotColumn.Width = new GridLength(0.2, GridUnitType.Star);
    }
  }

  public void ExitSamplingMode()
  {
    NowPlotColumn.MinWidth = Model.Mag.IsSampling ? 25 : 0;
  }

  #endregion

  #region ISeriesSelectorView members =======================================

  public SeriesSelector.ISeriesSelectorView SeriesSelectorView => SeriesSelector;

  #endregion

  #region Event Handlers ====================================================

  void PlotSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    ToggleNowPlotPredominance();
  }

  void ToggleNowPlotPredominance()
  {
    // Equal widths count as selection-predominant, so a double click on an even split maximizes
    // the now plot.
    if (NowPlotColumn.ActualWidth <= SelectionPlotColumn.ActualWidth)
      MaximizeNowPlot();
    else
      MaximizeReviewPlot();
  }

  public void MaximizeReviewPlot()
  {
    // While sampling the now plot is not hidden but drops to a 20 percent share with its 25 pixel
    // floor.
    if (Model.Mag.IsSampling)
    {
      MinimizeNowPlotWhileSampling();
      return;
    }

    NowPlotColumn.MinWidth = 0;
    SelectionPlotColumn.Width = new GridLength(1, GridUnitType.Star);
    NowPlotColumn.Width = new GridLength(0, GridUnitType.Star);
  }

  void MinimizeNowPlotWhileSampling()
  {
    NowPlotColumn.MinWidth = 25;
    SelectionPlotColumn.Width = new GridLength(0.8, GridUnitType.Star);
    NowPlotColumn.Width = new GridLength(0.2, GridUnitType.Star);
  }

  public void MaximizeNowPlot()
  {
    NowPlotColumn.MinWidth = 25;
    SelectionPlotColumn.Width = new GridLength(0, GridUnitType.Star);
    NowPlotColumn.Width = new GridLength(1, GridUnitType.Star);
  }

  double _nowColumnWidth;
  double _selectionColumnWidth;

  protected void RememberColumnWidths()
  {
    _nowColumnWidth = NowPlotColumn.ActualWidth;
    _selectionColumnWidth = SelectionPlotColumn.ActualWidth;
  }

  protected void RestoreColumnWidths()
  {
    // A zero width in either remembered value falls back to a 2:8 now-to-selection split.
    // Otherwise the remembered pixel widths become star weights, keeping their proportion.
    if (_nowColumnWidth == 0 || _selectionColumnWidth == 0)
    {
      NowPlotColumn.Width = new GridLength(2, GridUnitType.Star);
      SelectionPlotColumn.Width = new GridLength(8, GridUnitType.Star);
      return;
    }
    // A selection column at its minimum takes 20 from the now column, e.g. 300 and 100 with
    // MinWidth 100 become weights 280 and 120.
    if (_selectionColumnWidth == SelectionPlotColumn.MinWidth)
    {
      _nowColumnWidth -= 20;
      _selectionColumnWidth += 20;
    }
    NowPlotColumn.Width = new GridLength(_nowColumnWidth, GridUnitType.Star);
    SelectionPlotColumn.Width = new GridLength(_selectionColumnWidth, GridUnitType.Star);
  }

  void SelectedPlotRegion_MouseEnter(object sender, MouseEventArgs e)
  {
    Model.MouseEnterSelectedPlot();
  }

  void NowPlotRegion_MouseEnter(object sender, MouseEventArgs e)
  {
    Model.MouseEnterNowPlot();
  }

  void PlotSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
  {
    // A drag that leaves the selection column at or below its minimum snaps to a full-width now
    // plot.
    if (SelectionPlotColumn.ActualWidth <= SelectionPlotColumn.MinWidth)
    {
      MaximizeNowPlot();
    }
  }

  void SeriesSelector_Expanded(object sender, RoutedEventArgs e)
  {
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  void SeriesSelector_Collapsed(object sender, RoutedEventArgs e)
  {
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  void SeriesSelectorSublistSize_Changed(object sender, RoutedEventArgs e)
  {
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  /// <summary>
  /// An X below zero marks that no drag start has been recorded.
  /// </summary>
  Point GridDragStartPosition = new Point(-1, -1);

  void NowGrid_PreviewMouseMove(object sender, MouseEventArgs e)
  {
    Point position = e.GetPosition(NowGrid);
    Point positionInPlot = e.GetPosition(Model.NowPlot.View.PlotLayer);
    // Only points from the top of the plot layer down to 30 pixels above its bottom count as
    // inside the plot.
    bool isInPlot =
      positionInPlot.Y >= 0 && positionInPlot.Y < Model.NowPlot.View.PlotLayer.ActualHeight - 30;

    if (Keyboard.Modifiers == ModifierKeys.Control)
      return;

    // While the button is up the start point follows the pointer, so the first drag delta starts
    // at the latest position.
    if (e.LeftButton == MouseButtonState.Released)
    {
      GridDragStartPosition = position;
      return;
    }

    if (GridDragStartPosition.X < 0)
    {
      GridDragStartPosition = position;
      return;
    }

    if ((isInPlot) && StartSuperDrag && AllowSuperDrag)
    {
      // Moving left gives a positive delta that widens the now column. Resetting the start point
      // after each move keeps deltas incremental.
      double deltaX = GridDragStartPosition.X - position.X;

      ResizePlotSplit(deltaX);
      GridDragStartPosition = position;
    }
  }

  void ResizePlotSplit(double delta)
  {
    double newWidth = NowPlotColumn.ActualWidth + delta;
    double totalWidth = NowPlotColumn.ActualWidth + SelectionPlotColumn.ActualWidth;

    // A now column that would fill the total width hands over to the sampling layout rules.
    if (newWidth >= totalWidth)
    {
      EnterSamplingMode();
    }
    else
    {
      NowPlotColumn.MinWidth = Model.Mag.IsSampling ? 25 : 0;
      // Both new widths are clamped at zero and used as star weights, so their sum stays the
      // previous total unless clamping applies.
      double selWidth = Math.Max(0, SelectionPlotColumn.ActualWidth - delta);
      SelectionPlotColumn.Width = new GridLength(selWidth, GridUnitType.Star);
      double nowWidth = Math.Max(0, NowPlotColumn.ActualWidth + delta);
      NowPlotColumn.Width = new GridLength(nowWidth, GridUnitType.Star);
    }
  }

  void NowGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
  {
    GridDragStartPosition = new Point(-1, -1);
    StartSuperDrag = false;
  }

  void NowGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    GridDragStartPosition = e.GetPosition(NowGrid);
    // The gesture is armed only when the selection column is collapsed below one pixel and the
    // press is below the model's top margin.
    if (SelectionPlotColumn.ActualWidth < 1 && GridDragStartPosition.Y > Model.SuperDragZoneTopMargin)
      StartSuperDrag = true;
  }

  protected bool StartSuperDrag = false;
  protected bool AllowSuperDrag = false;

  void NowGrid_MouseLeave(object sender, MouseEventArgs e)
  {
    StartSuperDrag = false;
  }

  #endregion
}

