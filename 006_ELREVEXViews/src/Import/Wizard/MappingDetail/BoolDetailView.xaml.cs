/*
 * User control code-behind whose only work is loading its XAML markup.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Import.Wizard.MappingDetail;

public partial class BoolDetailView : UserControl
{
    #region Constructors

    public BoolDetailView()
    {
        InitializeComponent();
    }

    #endregion
}
