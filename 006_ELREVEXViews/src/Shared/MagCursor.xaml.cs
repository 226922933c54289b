using System.Windows.Controls;

namespace ELREVEX.Views.Shared;

/// <summary>
///     Interaction logic for MagCursor.xaml
/// </summary>
public partial class MagCursor : UserControl
{
    /// <summary>
    /// Sets up the controls declared in MagCursor.xaml.
    /// </summary>
    public MagCursor()
    {
        InitializeComponent();
    }
}
