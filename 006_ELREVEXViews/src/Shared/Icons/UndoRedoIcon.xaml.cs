using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// Interaction logic for UndoRedoIcon.xaml
    /// </summary>
    public partial class UndoRedoIcon : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in the paired XAML; there is no other state.
        /// </summary>
        public UndoRedoIcon()
        {
            InitializeComponent();
        }
    }
}
