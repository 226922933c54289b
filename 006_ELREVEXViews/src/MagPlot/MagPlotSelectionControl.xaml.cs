/*
 * Code-behind for a user control whose only work is loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Model;

namespace ELREVEX.Views.MagPlot;

public partial class MagPlotSelectionControl : UserControl {
	public MagPlotSelectionControl() {
		this.InitializeComponent();
	}
}
