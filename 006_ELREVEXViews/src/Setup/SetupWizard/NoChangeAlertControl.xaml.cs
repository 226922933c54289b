using System.Windows.Controls;

namespace ELREVEX.Views.Setup.SetupWizard
{
	/// <summary>
	/// Interaction logic for NoChangeAlertControl.xaml
	/// </summary>
	public partial class NoChangeAlertControl : UserControl
	{
	    /// <summary>
	    /// Holds only the alert layout defined in XAML.
	    /// </summary>
	    public NoChangeAlertControl()
	    {
	        InitializeComponent();
	    }
	}
}
