/*
 * Dialog view for changing a survey line; it holds its view model and can be shown modally or
 * modelessly.
 */
namespace ELREVEX.Views.Dialogs
{
    public interface IChangeSurveyLineView
    {
        ChangeSurveyLineViewModel ViewModel { get; set; }
        void InitializeComponent();
        void Show();
        bool? ShowDialog();
        void Close();
    }
}
