using System.Windows.Controls;

namespace ELREVEX.Views.SurveyLineList
{
    /// <summary>
    /// Interaction logic for LineSplitterPanel.xaml
    /// </summary>
    public partial class LineSplitterPanel : UserControl
    {
        /// <summary>
        /// Has no code-behind logic beyond loading its XAML.
        /// </summary>
        public LineSplitterPanel()
        {
            InitializeComponent();
        }
    }
}
