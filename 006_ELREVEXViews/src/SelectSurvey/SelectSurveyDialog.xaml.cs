using System.Windows;

namespace ELREVEX.Views.SelectSurvey
{
  /// <summary>
  /// Interaction logic for SelectSurveyDialog.xaml
  /// </summary>
  public partial class SelectSurveyDialog : Window
  {
    public SelectSurveyDialog()
    {
      // InitializeComponent must run before the dialog is shown so its named elements exist.
      InitializeComponent();
    }
  }
}
