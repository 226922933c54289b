/*
 * Dialog view for changing a target; it holds its view model and can be shown modally or
 * modelessly.
 */
namespace ELREVEX.Views.Dialogs
{
    public interface IChangeTargetView
    {
        ChangeTargetViewModel ViewModel { get; set; }
        void InitializeComponent();
        void Close();
        void Show();
        bool? ShowDialog();
    }
}
