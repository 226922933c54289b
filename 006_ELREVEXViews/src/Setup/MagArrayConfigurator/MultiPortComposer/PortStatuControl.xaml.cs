/*
 * A user control holding the port status display defined in XAML, with no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer
{
    public partial class PortStatuControl : UserControl
    {
        public PortStatuControl()
        {
            InitializeComponent();
        }
    }
}
