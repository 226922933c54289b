/*
 * Code-behind for the map export dialog, with the same logic as the image dialog. Args becomes the
 * DataContext, FontScale drives Dpi, and the keep-aspect box links width and height.
 */
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Dialogs.ExportMap
{
	/// <summary>Interaction logic for ExportMapDialog.xaml</summary>
	public partial class ExportMapDialog
	{
		private double aspectRatio;

		public ExportMapDialog()
		{
			InitializeComponent();
		}

		public ExportMapArgs Args
		{
			get { return (ExportMapArgs)DataContext; }
			set
			{
				DataContext = value;
				// The ratio comes from the sizes at assignment and is not updated afterwards; a
				// zero width or height gives 1.
				aspectRatio = value.PixelWidth == 0 || value.PixelHeight == 0 ? 1 : value.PixelWidth / value.PixelHeight;
				value.PropertyChanged += Args_PropertyChanged;
			}
		}

		private void Args_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Detaching while the paired dimension is set keeps that change from bouncing back
			// into this handler.
			Args.PropertyChanged -= Args_PropertyChanged;
			switch (e.PropertyName)
			{
				case nameof(ExportMapArgs.FontScale):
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
			// Setting DialogResult closes a dialog shown with ShowDialog and returns true.
			DialogResult = true;
		}
	}
}
