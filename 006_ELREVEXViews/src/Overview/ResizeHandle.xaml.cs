/*
 * Shows a handle whose border turns yellow while the mouse is over it and dim gray once it leaves,
 * as hover feedback.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace ELREVEX.Views.Overview
{
    public partial class ResizeHandle : UserControl
    {
        public ResizeHandle()
        {
            InitializeComponent();
        }

        private void userControl_MouseEnter(object sender, MouseEventArgs e)
        {
            BorderBrush = Brushes.Yellow;
        }

        private void userControl_MouseLeave(object sender, MouseEventArgs e)
        {
            BorderBrush = Brushes.DimGray;
        }
    }
}
