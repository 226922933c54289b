/*
 * An icon user control whose code-behind does nothing beyond loading its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Documents.DocumentStructures;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for GPSIcon.xaml
    /// </summary>
    public partial class GPSIcon : UserControl
    {
        public GPSIcon()
        {
            InitializeComponent();

        }
    }
}
