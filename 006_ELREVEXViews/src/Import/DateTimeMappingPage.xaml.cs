/*
 * Supports the date and time mapping step of the import. ViewModel reads and writes the
 * DataContext as a UniversalImportViewModel. Header styles are looked up from resources once the
 * XAML is loaded. Two collection-view filters and a selection handler keep the listed columns and
 * the preview in step with that view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for DateTimeMappingPage.xaml
/// </summary>
public partial class DateTimeMappingPage : UserControl
{
	private readonly IUnityContainer _container;
	public UniversalImportViewModel ViewModel
	{
		get => DataContext as UniversalImportViewModel;
		set => DataContext = value;
	}

	public Style MappedColumnHeaderStyle { get; set; }
	public Style UnmappedColumnHeaderStyle { get; set; }

	public DateTimeMappingPage()
	{
		InitializeComponent();
		// Must run after InitializeComponent, because the styles come from resources that call
		// loads; FindResource throws if either key is missing.
		FindResources();

	}

	private void FindResources()
	{
		MappedColumnHeaderStyle = (Style)FindResource("MappedColumnHeaderStyle");
		UnmappedColumnHeaderStyle = (Style)FindResource("UnmappedColumnHeaderStyle");
	}
	private void MappingPage_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
	}

	private void DestinationColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Any change of destination column asks the view model to rebuild the preview; nothing
		// happens while no UniversalImportViewModel is set.
		ViewModel?.CreatePreviewCommand.Execute(null);
	}

	private void PropertiesSource_OnFilter(object sender, FilterEventArgs e)
	{
		var item = (PropInfoVM)e.Item;
		// Only properties whose IsVisible is true stay in the view; an item that is not a
		// PropInfoVM makes the cast throw.
		e.Accepted = item.IsVisible;

	}

	/// <summary>
	/// Only columns mapped to a date or time property are listed on this page.
	/// </summary>
	private void DateTimeColumnsSource_OnFilter(object sender, FilterEventArgs e)
	{
		e.Accepted = e.Item is ImportColumnViewModel col && ViewModel?.DateTimePropCollection.Contains(col.VoPropertyInfo) == true;
	}
}
