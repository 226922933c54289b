using System.Windows.Controls;

namespace ELREVEX.Views.Shared;

/// <summary>
/// Interaction logic for Clock.xaml
/// </summary>
public partial class Clock : UserControl
{
    public Clock()
    {
        // This builds a 16×16 clock whose strokes follow Foreground.
        InitializeComponent();
    }
}
