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

using ELREVEX.ViewModels;


namespace ELREVEX.Views
{
	public class NowArrow : UserControl, IComponentConnector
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
			var stroke = (SolidColorBrush)e.NewValue;
			this.Arrow_Accent.Stroke = stroke;
		}

		public NowArrow()
		{
			InitializeComponent();
			this.ArrowDropShadowEffect = new DropShadowEffect();
			this.ArrowDropShadowEffect.Opacity = 0.5;
			this.ArrowDropShadowEffect.BlurRadius = 3;
			this.ArrowDropShadowEffect.ShadowDepth = 3;
		}

		DropShadowEffect? ArrowDropShadowEffect;

		internal NowArrow UserControl;

		internal Grid LayoutRoot;

		internal Canvas Arrow;

		internal Path Arrow_Body;

		internal Path Arrow_Accent;

		private bool _contentLoaded;

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/Views;component/shared/nowarrow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					UserControl = (NowArrow)target;
					return;
				case 2:
					LayoutRoot = (Grid)target;
					return;
				case 3:
					Arrow = (Canvas)target;
					return;
				case 4:
					Arrow_Body = (Path)target;
					return;
				case 5:
					Arrow_Accent = (Path)target;
					return;
				default:
					_contentLoaded = true;
					return;
			}
		}
	}
}
