using System.Windows.Controls;

namespace ELREVEX.Views.Shared;

/// <summary>
/// Interaction logic for EyeIcon.xaml
/// </summary>
public partial class EyeIcon : UserControl
{
    #region Constructor

    public EyeIcon()
    {
        // This builds an 18×12 eye whose strokes and pupil take Foreground.
        InitializeComponent();
    }
        #endregion
    }
