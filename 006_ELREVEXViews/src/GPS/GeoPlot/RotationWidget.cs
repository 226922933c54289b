using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RotationalSlider;

/// <summary>
/// The ring drawn over the compass rose to show that it can be turned; the compass colours it
/// through Foreground (idle, hovered, dragging). It takes no mouse input itself, so the rose
/// beneath it gets the drag.
/// </summary>
public class RotationWidget : Control
{
    public RotationWidget()
    {
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        double radius = System.Math.Min(ActualWidth, ActualHeight) / 2 - 2;
        if (radius <= 0) return;
        var centre = new Point(ActualWidth / 2, ActualHeight / 2);
        drawingContext.DrawEllipse(null, new Pen(Foreground, 2), centre, radius, radius);
    }
}
