using System.Windows.Controls;

namespace ELREVEX.Views;

/// <summary>
/// Interaction logic for InternalGPSIcon.xaml
/// </summary>
public partial class InternalGPSIcon : UserControl
{
    /// <summary>
    /// The XAML defines only an Ellipse named GPSBg inside LayoutRoot.
    /// </summary>
    public InternalGPSIcon()
    {
        InitializeComponent();
    }
}
