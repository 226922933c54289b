using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELREVEX.Views.Shared.Icons;

/// <summary>
/// A marker flag on its pole, 32 by 32, drawn in the Foreground brush; the map makes its marker
/// cursor from it (hot spot at the pole's foot).
/// </summary>
public class MarkerIcon : UserControl
{
    public MarkerIcon()
    {
        Width = 32;
        Height = 32;
        var flag = new Path
        {
            Data = Geometry.Parse("M 1,32 V 1 H 3 V 32 Z M 3,2 L 24,8 L 3,14 Z"),
        };
        flag.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { Source = this });
        Content = new Canvas { Width = 32, Height = 32, Children = { flag } };
    }
}
