using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot.GuideGrid;

/// <summary>
/// Interaction logic for GuideGridListView.xaml
/// </summary>
public partial class GuideGridListView : UserControl
{
	/// <summary>
	/// Builds the list view from its XAML.
	/// </summary>
	public GuideGridListView()
	{
		InitializeComponent();
	}
}
