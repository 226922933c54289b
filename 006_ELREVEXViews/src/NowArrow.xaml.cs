/*
 * Arrow control with two dependency properties that restyle parts defined in its XAML. HasShadow
 * puts a drop shadow on the arrow or takes it off, and Stroke recolours the accent outline. The
 * shadow object is built once in the constructor and reused on each toggle.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace ELREVEX.Views
{
	public partial class NowArrow : UserControl
	{
		public static readonly DependencyProperty HasShadowProperty = DependencyProperty.Register(
				"HasShadow",
				typeof(bool),
				typeof(NowArrow),
				new FrameworkPropertyMetadata(false, OnHasShadowChanged)
			);

		public bool HasShadow
		{
			get { return (bool)GetValue(HasShadowProperty); }
			set { SetValue(HasShadowProperty, value); }
		}

		private static void OnHasShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NowArrow)d).OnHasShadowChanged(e);
		}

		protected virtual void OnHasShadowChanged(DependencyPropertyChangedEventArgs e)
		{
			var useShadow = (bool)e.NewValue;
			if(useShadow)
			{
				Arrow.Effect = ArrowDropShadowEffect;
			}
			else
			{
				Arrow.Effect = null;
			}
		}

		/// <summary>
		/// The White default never passes through OnStrokeChanged, because change callbacks fire
		/// only on a real change. The accent keeps its XAML stroke until Stroke is set.
		/// </summary>
		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
				"Stroke",
				typeof(Brush),
				typeof(NowArrow),
				new FrameworkPropertyMetadata(Brushes.White, OnStrokeChanged)
			);

		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NowArrow)d).OnStrokeChanged(e);
		}

		protected virtual void OnStrokeChanged(DependencyPropertyChangedEventArgs e)
		{
			var stroke = (Brush)e.NewValue;
			this.Arrow_Accent.Stroke = stroke;
		}

		public NowArrow()
		{
			InitializeComponent();
			// Built after InitializeComponent and before outside code can set HasShadow, so
			// OnHasShadowChanged finds it ready. The shadow has a depth and blur of 3 at half
			// opacity.
			this.ArrowDropShadowEffect = new DropShadowEffect();
			this.ArrowDropShadowEffect.Opacity = 0.5;
			this.ArrowDropShadowEffect.BlurRadius = 3;
			this.ArrowDropShadowEffect.ShadowDepth = 3;
		}

		DropShadowEffect? ArrowDropShadowEffect;

	}
}
