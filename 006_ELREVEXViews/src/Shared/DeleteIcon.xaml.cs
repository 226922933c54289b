using System.Windows.Controls;

namespace ELREVEX.Views.Shared;

/// <summary>
/// Interaction logic for DeleteIcon.xaml
/// </summary>
public partial class DeleteIcon : UserControl
{
    #region Constructor

    public DeleteIcon()
    {
        // This builds a 14×16 bin outline drawn with Foreground.
        InitializeComponent();
    }
        #endregion
    }
