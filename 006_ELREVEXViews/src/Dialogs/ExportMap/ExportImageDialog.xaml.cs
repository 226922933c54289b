/*
 * Code-behind for the single-image export dialog. It ties Dpi to FontScale and, while the
 * keep-aspect box is checked, keeps width and height at the ratio captured when Args was assigned.
 */
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Dialogs.ExportMap
{
	/// <summary>Interaction logic for ExportImageDialog.xaml</summary>
	public partial class ExportImageDialog
	{
		private double aspectRatio;

		public ExportImageDialog()
		{
			InitializeComponent();
		}

		public ExportMapArgs Args
		{
			get { return (ExportMapArgs)DataContext; }
			set
			{
				DataContext = value;
				// The ratio is fixed at assignment, and a zero dimension gives 1. Example: 1600 by
				// 800 gives 2, so a later width of 1000 sets the height to 500.
				aspectRatio = value.PixelWidth == 0 || value.PixelHeight == 0 ? 1 : value.PixelWidth / value.PixelHeight;
				value.PropertyChanged += Args_PropertyChanged;
			}
		}

		private void Args_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Detaching first stops the paired dimension set below from re-entering this handler.
			Args.PropertyChanged -= Args_PropertyChanged;
			switch (e.PropertyName)
			{
				case nameof(ExportMapArgs.FontScale):
					// Example: FontScale 150 gives Dpi 144.
					Args.Dpi = 96 * Args.FontScale / 100;
					break;
				case nameof(ExportMapArgs.PixelWidth):
					if (KeepAspectRatioCB.IsChecked == true)
						Args.PixelHeight = Args.PixelWidth / aspectRatio;
					break;
				case nameof(ExportMapArgs.PixelHeight):
					if (KeepAspectRatioCB.IsChecked == true)
						Args.PixelWidth = Args.PixelHeight * aspectRatio;
					break;
					
			}

			Args.PropertyChanged += Args_PropertyChanged;
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
