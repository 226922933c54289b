/*
 * A user control that only loads its XAML. It also carries a shared, reassignable static width
 * value of 1e-06.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for GapMarker.xaml
    /// </summary>
    public partial class GapMarker : UserControl
    {
        #region constructors
        public GapMarker()
        {
            InitializeComponent();
        }
        #endregion constructors

        public static double DisplacedWidth = 1e-06;
    }
}
