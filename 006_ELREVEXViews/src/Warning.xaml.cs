/*
 * Warning triangle whose look follows two dependency properties: IsHighlighted switches the
 * triangle's outline between lime and black, and Severity picks an amber or red gradient fill from
 * resources. Each static callback casts the sender and passes the old and new values to a virtual
 * instance handler that changes trianglePath.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELREVEX.Views
{
	public partial class Warning : UserControl
	{
		public static readonly DependencyProperty IsHighlightedProperty;

		public static readonly DependencyProperty SeverityProperty;

		/// <summary>
		/// Registering both properties in the static constructor makes them exist before any
		/// instance reads or sets them.
		/// </summary>
		static Warning()
		{
			IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(Warning), new FrameworkPropertyMetadata(false, OnIsHighlightedChanged));
			SeverityProperty = DependencyProperty.Register("Severity", typeof(int), typeof(Warning), new FrameworkPropertyMetadata(0, OnSeverityChanged));
		}

		public Warning()
		{
			InitializeComponent();
		}
		

		public bool IsHighlighted
		{
			get { return (bool)GetValue(IsHighlightedProperty); }
			set { SetValue(IsHighlightedProperty, value); }
		}

		private static void OnIsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (Warning)d;
			var oldIsHighlighted = (bool)e.OldValue;
			// Inside the callback the property already holds the new value, so only the old value
			// is taken from the event args.
			var newIsHighlighted = control.IsHighlighted;
			control.OnIsHighlightedChanged(oldIsHighlighted, newIsHighlighted);
		}

		protected virtual void OnIsHighlightedChanged(bool oldIsHighlighted, bool newIsHighlighted)
		{
			if (newIsHighlighted)
			{
				this.trianglePath.Stroke = Brushes.Lime;
			}
			else
			{
				// Back to the stroke Warning.xaml gives the triangle.
				this.trianglePath.Stroke = Brushes.Black;
			}
		}

		public int Severity
		{
			get { return (int)GetValue(SeverityProperty); }
			set { SetValue(SeverityProperty, value); }
		}

		private static void OnSeverityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (Warning)d;
			var oldSeverity = (int)e.OldValue;
			var newSeverity = control.Severity;
			control.OnSeverityChanged(oldSeverity, newSeverity);
		}

		protected virtual void OnSeverityChanged(int oldSeverity, int newSeverity)
		{
			Brush? triangleFill = null;
			// Any Severity up to 2 gets amber, including the default 0 and negative values; 3 and
			// above gets red. For example, raising Severity from 2 to 3 replaces the amber
			// gradient with RedWarningGradient. FindResource throws if the key cannot be found.
			if (newSeverity <= 2)
			{
				triangleFill = (System.Windows.Media.Brush)FindResource("AmberWarningGradient");
			}
			else if (newSeverity >= 3)
			{
				triangleFill = (Brush)FindResource("RedWarningGradient");
			}
			if(triangleFill is not null)
			{
				this.trianglePath.Fill = triangleFill;
			}
		}
	}
}
