/*
 * Dialog view for changing a marker, bound to a ChangeMarkerViewModel and shown modally.
 */
namespace ELREVEX.Views.Dialogs
{
    public interface IChangeMarkerView
    {
        ChangeMarkerViewModel ViewModel { get; set; }
        void InitializeComponent();
        void Close();
        bool? ShowDialog();
    }
}
