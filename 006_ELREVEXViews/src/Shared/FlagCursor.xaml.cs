using System.Windows.Controls;

namespace ELREVEX.Views.Shared;

/// <summary>
/// Interaction logic for FlagCursor.xaml
/// </summary>
public partial class FlagCursor : UserControl
{
    #region Constructor

    public FlagCursor()
    {
        // The pole stretches to the control's height, while the pennant keeps a fixed size.
        InitializeComponent();
    }
        #endregion
    }
