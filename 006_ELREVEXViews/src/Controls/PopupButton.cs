/*
 * Button that raises its click as soon as the mouse is pressed, and marks the preview press and
 * release as handled so no second click follows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ELREVEX.Views.Controls
{
	public class PopupButton : Button
	{
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			OnClick();
			e.Handled = true;
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			e.Handled = true;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
		}
	}
}
