/*
 * A user control holding a button defined in XAML with no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer
{
    public partial class MultiPortConfigButton : UserControl
    {
        public MultiPortConfigButton()
        {
            InitializeComponent();
        }
    }
}
