/*
 * Code-behind for the UTM entry control: ViewModel reads and writes the DataContext as a
 * LocationVm, and Orientation is a dependency property that defaults to Horizontal and has no
 * change callback.
 */
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.Location;

public partial class UtmEntry
{
    public static readonly System.Windows.DependencyProperty OrientationProperty =
        System.Windows.DependencyProperty.Register(nameof(Orientation), typeof(System.Windows.Controls.Orientation),
            typeof(UtmEntry),
            new System.Windows.PropertyMetadata(System.Windows.Controls.Orientation.Horizontal));

    public LocationVm ViewModel
    {
        // A direct cast, so a DataContext of another type throws InvalidCastException, and a null
        // DataContext gives null.
        get => (LocationVm)DataContext;
        set => DataContext = value;
    }

    public UtmEntry()
    {
        InitializeComponent();
    }

    public System.Windows.Controls.Orientation Orientation
    {
        get => (System.Windows.Controls.Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
}
