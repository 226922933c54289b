/*
 * Code-behind that only loads this control's XAML content.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot.Tools;

public partial class AnalysisControl : UserControl
{
	public AnalysisControl()
	{
		InitializeComponent();
	}
}
