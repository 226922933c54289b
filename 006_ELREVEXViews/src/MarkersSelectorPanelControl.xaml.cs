using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using ELREVEX.ViewModels;

namespace ELREVEX.Views
{
	public class MarkersSelectorPanelControl : UserControl, IComponentConnector
	{
		internal MarkersSelectorPanelControl UserControl;

		internal Grid LayoutRoot;

		internal Grid MarkersSelectorPanel;

		internal CheckBox ShowLinesCheckbox;

		internal CheckBox ShowTargetsCheckbox;

		private bool _contentLoaded;

		public MarkersSelectorPanelControl()
		{
			InitializeComponent();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/Views;component/shared/markersselectorpanelcontrol.xaml", UriKind.Relative);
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
					UserControl = (MarkersSelectorPanelControl)target;
					return;
				case 2:
					LayoutRoot = (Grid)target;
					return;
				case 3:
					MarkersSelectorPanel = (Grid)target;
					return;
				case 4:
					ShowLinesCheckbox = (CheckBox)target;
					return;
				case 5:
					ShowTargetsCheckbox = (CheckBox)target;
					return;
				default:
					_contentLoaded = true;
					return;
			}
		}
	}
}
