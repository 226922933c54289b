using System.Windows;
using System.Windows.Controls;


namespace ELREVEX.Views.Shared.Icons
    {
    /// <summary>
    /// Interaction logic for CogIcon.xaml
    /// </summary>
    public partial class CogIcon : UserControl
        {
        /// <summary>
        /// Icon made only of XAML; the constructor only loads the markup.
        /// </summary>
        public CogIcon()
            {
            // Required to initialize variables
            InitializeComponent();


            }
        }
    }
