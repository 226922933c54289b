/*
 * Mag plot tool contract: an assignable model and client view, WPF-shaped mouse and key handlers,
 * and Clone returning another tool.
 */
using System.Windows.Input;
using Prism.Commands;

namespace ELREVEX.Views.MagPlot.Tools;

public interface IMagPlotTool
{
	IMagPlotPresentationModelBase Model { get; set; }
	IMagPlotToolClient View { get; set; }
	void PreviewMouseRightButtonUp (object sender, MouseButtonEventArgs e);
	void PreviewKeyUp (object sender, KeyEventArgs e);
	void PreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e);
	void PreviewKeyDown (object sender, KeyEventArgs e);
	void PreviewMouseWheel (object sender, MouseWheelEventArgs e);
	void MouseEnter (object sender, MouseEventArgs evArgs);
	void MouseMove (object sender, MouseEventArgs evArgs);
	void MouseLeave (object sender, MouseEventArgs evArgs);
	void PreviewMouseLeftButtonUp (object sender, MouseButtonEventArgs e);
	/// <summary>
	/// Model and View are settable, so a clone can be assigned a different model and view.
	/// </summary>
	IMagPlotTool Clone ();
}
