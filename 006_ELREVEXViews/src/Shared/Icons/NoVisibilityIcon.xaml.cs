/*
 * User control that only loads its XAML markup, with no members.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    public partial class NoVisibilityIcon : UserControl
    {
        public NoVisibilityIcon()
        {
            InitializeComponent();
        }
    }
}
