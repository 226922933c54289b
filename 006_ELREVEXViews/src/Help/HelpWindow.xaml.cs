using System.Windows;

namespace ELREVEX.Views.Help
{
  /// <summary>
  /// Interaction logic for HelpWindow.xaml
  /// </summary>
  public partial class HelpWindow : Window
  {
    public HelpWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Set Url of the Help Document so it loads the Page.
    /// </summary>
    /// <param name="url"></param>
    public void SetUrl(string url)
    {
      HelpViewer.Navigate(new System.Uri("file:///" + url));
    }
  }
}
