/*
 * Code-behind for a panel control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELREVEX.Views
{
	public partial class MarkersSelectorPanelControl : UserControl
	{

		public MarkersSelectorPanelControl()
		{
			InitializeComponent();
		}

	}
}
