/*
 * Draws a background grid of horizontal lines across the control and rebuilds it on every size
 * change. Draw clears LayoutRoot and builds two frozen Paths, each from a fresh StreamGeometry:
 * InitPath opens the geometry, DrawHorizontalLine writes figures into the shared GridPathContext,
 * and AddPath closes the context and adds the Path. The first Path holds the full line set and the
 * second holds only the centerline again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELREVEX.Views.MagPlot;

public partial class MagPlotGridView : UserControl, IMagPlotGridView
{
    public MagPlotGridView()
    {
        InitializeComponent();
        // Draw overwrites this starting spacing with one tenth of ActualHeight.
        VerticalSpacing = 10.0;
        GridBrush = Brushes.Black;
        SizeChanged += MagPlotGridView_SizeChanged;
    }

    private StreamGeometry GridGeometry { get; set; }

    private StreamGeometryContext GridPathContext { get; set; }

    public IMagPlotPresentationModelBase Model
    {
        get => (IMagPlotPresentationModelBase)DataContext;
        set => DataContext = value;
    }

    public double VerticalSpacing { get; set; }

    public Brush GridBrush { get; set; }

    public void Draw()
    {
        LayoutRoot.Children.Clear();
        InitPath();
        // Ten bands per height keeps the line count fixed. For example, a height of 200 gives a
        // spacing of 20.
        VerticalSpacing = ActualHeight / 10.0;
        DrawHorizontalLines(ActualHeight / 2.0);
        AddPath();
        InitPath();
        DrawHorizontalLine(ActualHeight / 2.0);
        AddPath();
    }

    private void MagPlotGridView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        Draw();
    }

    private void DrawHorizontalLines(double centerline)
    {
        DrawHorizontalLine(centerline);
        var step = 1;
        var belowY = centerline + step * VerticalSpacing;
        var aboveY = centerline - step * VerticalSpacing;
        // Lines are added in pairs, one below and one above the center, and the loop stops as soon
        // as either one leaves the control. With height 200 and spacing 20, lines fall at 100,
        // 80/120, 60/140, 40/160 and 20/180. Step 5 gives 200, which fails `< ActualHeight`, so
        // nine lines are drawn.
        while (belowY < ActualHeight && aboveY > 0.0)
        {
            DrawHorizontalLine(belowY);
            DrawHorizontalLine(aboveY);
            step++;
            belowY = centerline + step * VerticalSpacing;
            aboveY = centerline - step * VerticalSpacing;
        }
    }

    private void DrawHorizontalLine(double y)
    {
        // Lines at or beyond the top and bottom edges are skipped, so a zero height draws nothing.
        if (y > 0.0 && y < ActualHeight)
        {
            var p = new Point(0.0, y);
            var p2 = new Point(ActualWidth, y);
            GridPathContext.BeginFigure(p, false, false);
            GridPathContext.LineTo(p2, true, false);
        }
    }

    private void InitPath()
    {
        GridGeometry = new StreamGeometry();
        // InitPath must run before any DrawHorizontalLine call, because the context it opens is
        // the one they write into.
        GridPathContext = GridGeometry.Open();
    }

    private void AddPath()
    {
        var path = new Path { Stroke = GridBrush, StrokeThickness = 1.0 };
        path.Stroke.Freeze();
        // The context is closed before the geometry is assigned and frozen, so every figure
        // written since InitPath is included.
        GridPathContext.Close();
        path.Data = GridGeometry;
        path.Data.Freeze();
        LayoutRoot.Children.Add(path);
    }
}
