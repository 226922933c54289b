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
	public class SeriesPathIcon : UserControl, IComponentConnector
	{
		public static readonly DependencyProperty PathBrushProperty = DependencyProperty.Register(
				"PenBrush",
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

		protected virtual void OnPathBrushChanged(DependencyPropertyChangedEventArgs e)
		{
		}
		
		internal SeriesPathIcon UserControl;

		internal Grid LayoutRoot;

		internal Path ThePath;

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
			Uri resourceLocator = new Uri("/Views;component/shared/seriespathicon.xaml", UriKind.Relative);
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
					UserControl = (SeriesPathIcon)target;
					return;
				case 2:
					LayoutRoot = (Grid)target;
					return;
				case 3:
					ThePath = (Path)target;
					return;
				default:
					_contentLoaded = true;
					return;
			}
		}
	}
}
