/*
 * An icon user control whose code-behind does nothing beyond loading its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for LayersIcon.xaml
    /// </summary>
    public partial class LayersIcon : UserControl
    {
        public LayersIcon()
        {
            InitializeComponent();
        }
    }
}
