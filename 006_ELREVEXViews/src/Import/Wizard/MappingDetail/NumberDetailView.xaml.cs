/*
 * User control code-behind that does nothing beyond loading its own XAML markup.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Import.Wizard.MappingDetail;

public partial class NumberDetailView : UserControl
{
    #region Constructors

    public NumberDetailView()
    {
        InitializeComponent();
    }

    #endregion
}
