/*
 * Icon control that exposes a PathBrush dependency property, black by default. A static change
 * callback casts the sender and forwards the change to a virtual instance handler that derived
 * controls can override.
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
	public partial class SeriesPathIcon : UserControl
	{
		public static readonly DependencyProperty PathBrushProperty = DependencyProperty.Register(
				"PathBrush",
				typeof(Brush),
				 typeof(SeriesPathIcon),
				new FrameworkPropertyMetadata(Brushes.Black, OnPathBrushChanged)
			);

		public SeriesPathIcon()
		{
			InitializeComponent();
		}

		public Brush PathBrush
		{
			get { return (Brush)GetValue(PathBrushProperty); }
			set { SetValue(PathBrushProperty, value); }
		}

		private static void OnPathBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SeriesPathIcon)d).OnPathBrushChanged(e);
		}

		/// <summary>
		/// Called only when PathBrush's value actually changes, never for the Black default. The
		/// base body does nothing, so any reaction to a new brush comes from an override.
		/// </summary>
		protected virtual void OnPathBrushChanged(DependencyPropertyChangedEventArgs e)
		{
		}
		

	}
}
