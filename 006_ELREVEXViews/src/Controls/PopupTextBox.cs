/*
 * TextBox that lets its base class handle nearly every mouse, key, text, focus, touch, stylus and
 * manipulation event first, then marks the event as handled. Those routed events therefore stop
 * here instead of reaching the controls that contain the box. Typing still works because each
 * override calls the base method first, and OnKeyDown lets a set of editing keys keep routing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.Controls
{
	public class PopupTextBox : TextBox
	{
		/// <summary>
		/// Marking the preview event handled also marks the paired bubbling MouseDown as handled
		/// for ordinary handlers.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			e.Handled = true;
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			e.Handled = true;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Preview key-down is left unhandled, so key presses still tunnel down to the text
			// box.
			base.OnPreviewKeyDown(e);
		}

		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);
			e.Handled = true;
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);
			e.Handled = true;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			e.Handled = true;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			e.Handled = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Letters, digits, numpad digits, Backspace, Delete, Enter, Left, Right and the numpad
			// decimal key keep whatever Handled state base set. All other keys are marked handled.
			// For example, the 5 key is not forced to handled here, while Up, Tab and the
			// main-keyboard period (OemPeriod) stop at this box.
			if (e.Key is >= Key.A and <= Key.Z or (>= Key.D0 and <= Key.D9) or (>= Key.NumPad0 and <= Key.NumPad9)
			    or Key.Back or Key.Delete or Key.Enter or Key.Left or Key.Right or Key.Decimal)
				return;
			else
				e.Handled = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			e.Handled = true;
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			// Base inserts the text before the event is marked handled, so typed input still
			// reaches the box.
			base.OnTextInput(e);
			e.Handled = true;
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			// Focus events are handled after base updates the box's state, so GotFocus and
			// LostFocus do not bubble to ancestors.
			e.Handled = true;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			e.Handled = true;
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			e.Handled = true;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			e.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			e.Handled = true;
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			e.Handled = true;
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);
			e.Handled = true;
		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			base.OnTouchMove(e);
			e.Handled = true;
		}

		protected override void OnTouchUp(TouchEventArgs e)
		{
			base.OnTouchUp(e);
			e.Handled = true;
		}

		protected override void OnTouchEnter(TouchEventArgs e)
		{
			base.OnTouchEnter(e);
			e.Handled = true;
		}

		protected override void OnTouchLeave(TouchEventArgs e)
		{
			base.OnTouchLeave(e);
			e.Handled = true;
		}

		protected override void OnStylusDown(StylusDownEventArgs e)
		{
			base.OnStylusDown(e);
			e.Handled = true;
		}

		protected override void OnStylusMove(StylusEventArgs e)
		{
			base.OnStylusMove(e);
			e.Handled = true;
		}

		protected override void OnStylusUp(StylusEventArgs e)
		{
			base.OnStylusUp(e);
			e.Handled = true;
		}

		protected override void OnStylusEnter(StylusEventArgs e)
		{
			base.OnStylusEnter(e);
			e.Handled = true;
		}

		protected override void OnStylusLeave(StylusEventArgs e)
		{
			base.OnStylusLeave(e);
			e.Handled = true;
		}

		protected override void OnStylusInAirMove(StylusEventArgs e)
		{
			base.OnStylusInAirMove(e);
			e.Handled = true;
		}

		protected override void OnStylusInRange(StylusEventArgs e)
		{
			base.OnStylusInRange(e);
			e.Handled = true;
		}

		protected override void OnStylusOutOfRange(StylusEventArgs e)
		{
			base.OnStylusOutOfRange(e);
			e.Handled = true;
		}

		protected override void OnStylusSystemGesture(StylusSystemGestureEventArgs e)
		{
			base.OnStylusSystemGesture(e);
			e.Handled = true;
		}

		protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
		{
			base.OnManipulationStarting(e);
			e.Handled = true;
		}

		protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
		{
			base.OnManipulationDelta(e);
			e.Handled = true;
		}

		protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
		{
			base.OnManipulationInertiaStarting(e);
			e.Handled = true;
		}

		protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
		{
			base.OnManipulationCompleted(e);
			e.Handled = true;
		}
	}
}
