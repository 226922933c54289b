/*
 * Hosts the file selection step of the import: it loads its XAML and exposes the DataContext as a
 * UniversalImportViewModel, or null when the context is some other type.
 */
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for FileSelectPage.xaml
/// </summary>
public partial class FileSelectPage : UserControl
{
	private readonly IUnityContainer _container;


	public UniversalImportViewModel ViewModel
	{
		get => DataContext as UniversalImportViewModel;
		set => DataContext = value;
	}

	public FileSelectPage()
	{
		InitializeComponent();
	}
}
