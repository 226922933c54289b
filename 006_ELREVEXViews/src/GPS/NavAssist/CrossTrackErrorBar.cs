using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.GPS.NavAssist;

/// <summary>
/// A horizontal bar showing how far the boat is off the selected guide line: a marker moves from
/// the centre towards the end on the side of the error, reaching the end at MaxError metres (and
/// staying there beyond it).
/// </summary>
public class CrossTrackErrorBar : FrameworkElement
{
    public static readonly DependencyProperty ErrorProperty =
        DependencyProperty.Register(nameof(Error), typeof(double), typeof(CrossTrackErrorBar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty MaxErrorProperty =
        DependencyProperty.Register(nameof(MaxError), typeof(double), typeof(CrossTrackErrorBar),
            new FrameworkPropertyMetadata(10d, FrameworkPropertyMetadataOptions.AffectsRender));

    public double Error
    {
        get => (double)GetValue(ErrorProperty);
        set => SetValue(ErrorProperty, value);
    }

    public double MaxError
    {
        get => (double)GetValue(MaxErrorProperty);
        set => SetValue(MaxErrorProperty, value);
    }

    public CrossTrackErrorBar()
    {
        MinHeight = 12;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        double width = ActualWidth;
        double height = ActualHeight;
        if (width <= 0 || height <= 0) return;

        drawingContext.DrawRectangle(Brushes.DimGray, null, new Rect(0, 0, width, height));
        double centre = width / 2;
        drawingContext.DrawLine(new Pen(Brushes.White, 1), new Point(centre, 0), new Point(centre, height));

        double fraction = MaxError > 0 ? Math.Max(-1, Math.Min(1, Error / MaxError)) : 0;
        double x = centre + fraction * centre;
        drawingContext.DrawRectangle(Math.Abs(fraction) >= 1 ? Brushes.Red : Brushes.LawnGreen, null,
            new Rect(Math.Min(centre, x), height / 4, Math.Abs(x - centre), height / 2));
    }
}
