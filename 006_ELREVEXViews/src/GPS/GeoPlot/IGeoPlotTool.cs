/*
 * Input contract for a geo plot tool. Each handler has the (object sender, event args) shape of a
 * WPF routed event handler, so it can be attached directly to the control layer's events.
 */
using System.Windows.Input;
using ELREVEX.Views.GPS.GeoPlot.Tools;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPlotTool
{
	/// <summary>
	/// In WPF, Preview (tunnelling) events fire before their bubbling counterparts such as KeyDown,
	/// and a Preview handler that sets e.Handled stops ordinary handlers from running.
	/// </summary>
	void ControlLayer_PreviewMouseRightButtonUp (object sender, MouseButtonEventArgs e);
	void ControlLayer_PreviewKeyUp (object sender, KeyEventArgs e);
	void ControlLayer_PreviewKeyDown (object sender, KeyEventArgs e);
	void ControlLayer_PreviewMouseWheel (object sender, MouseWheelEventArgs e);
	void ControlLayer_PreviewMouseDown (object sender, MouseButtonEventArgs e);
	void ControlLayer_MouseDown (object sender, MouseButtonEventArgs e);
	void ControlLayer_PreviewMouseLeftButtonUp (object sender, MouseButtonEventArgs e);
	void ControlLayer_PreviewMouseMove (object sender, MouseEventArgs e);
	void ControlLayer_MouseLeave (object sender, MouseEventArgs e);
	void ControlLayer_MouseEnter (object sender, MouseEventArgs e);
	void UpdateCursor ();
	void ControlLayer_KeyUp (object sender, KeyEventArgs keyEventArgs);
	void ControlLayer_KeyDown (object sender, KeyEventArgs keyEventArgs);
}
