using System.Windows.Controls;

namespace ELREVEX.Views.GPS.NavAssist
{
    /// <summary>
    /// Interaction logic for TurnArrow.xaml
    /// </summary>
    public partial class TurnArrow : UserControl
    {
        /// <summary>
        /// Purely visual control with no code-behind logic.
        /// </summary>
        public TurnArrow()
        {
            InitializeComponent();
        }
    }
}
