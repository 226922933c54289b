/*
 * Code-behind for the magnetometer avatar control; it only loads its XAML layout.
 */
namespace ELREVEX.Views.SensorSelector
{
    public partial class MagAvatarControl
    {
        public MagAvatarControl()
        {
            InitializeComponent();
        }
    }
}
