using System.Windows;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Dialogs;

/// <summary>
/// Asks for a survey's name, surveyor, location and notes; the view module's new-survey and
/// edit-survey commands read SurveyVO after an OK.
/// </summary>
public partial class GetSurveyNameDialog : Window
{
    public GetSurveyNameDialog()
    {
        InitializeComponent();
        SurveyVO = new SurveyVO();
        surveyNameTextBox.Focus();
    }

    /// <summary>
    /// The survey the fields edit; the fields write into this object as the user types.
    /// </summary>
    public SurveyVO SurveyVO
    {
        get => (SurveyVO)DataContext;
        set => DataContext = value;
    }

    /// <summary>
    /// Only OK sets DialogResult; Cancel relies on IsCancel in the XAML, which closes the dialog
    /// with a false result.
    /// </summary>
    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
