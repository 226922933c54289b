using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.Views
{
    /// <summary>
    /// Provides a customized expander header that shows an icon and changes color when the layers visual is hidden 
    /// due to poor signal quality.
    /// </summary>
    public partial class ExpanderLayersHeader : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ExpanderLayersHeader()
        {
            // The mouse-leave storyboard is started by a XAML trigger, so no code is needed here.
            this.InitializeComponent();
        }
    }
}
