/*
 * Drives the general column-mapping page over the shared import view model held in DataContext,
 * with header styles loaded once at construction. Each source-header combo box subscribes to its
 * own SelectionChanged while it is loaded, so every change rebuilds the preview through
 * CreatePreviewCommand. The mapping grid reports its current row to the view model as the selected
 * column. Both subscriptions are added on Loaded and removed on Unloaded. The property list is
 * filtered by visibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for MappingPage.xaml
/// </summary>
public partial class MappingPage : UserControl, IComponentConnector, IStyleConnector
{
    private readonly IUnityContainer _container;

    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public System.Windows.Style MappedColumnHeaderStyle { get; set; }
    public System.Windows.Style UnmappedColumnHeaderStyle { get; set; }

    public MappingPage()
    {
        InitializeComponent();
        FindResources();
    }

    private void FindResources()
    {
        MappedColumnHeaderStyle = (System.Windows.Style)FindResource("MappedColumnHeaderStyle");
        UnmappedColumnHeaderStyle = (System.Windows.Style)FindResource("UnmappedColumnHeaderStyle");
    }

    private void PropertiesSource_OnFilter(object sender, FilterEventArgs e)
    {
        PropInfoVM propInfo = e.Item as PropInfoVM;
        // A null item, or one that is not a PropInfoVM, yields false here and is filtered out.
        e.Accepted = propInfo?.IsVisible == true;
    }

    private void SourceCsvHeaderComboBox_OnLoaded(object sender, RoutedEventArgs e)
    {
        ComboBox cb = sender as ComboBox;
        if (cb != null)
        {
            // This is paired with the removal in the Unloaded handler, so a combo that leaves the
            // visual tree stops triggering previews, and loading it again re-subscribes.
            cb.SelectionChanged += DestinationColumnSelectionChanged;
        }
    }

    private void DestinationColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UniversalImportViewModel viewModel = this.ViewModel;
        // Every header choice in any combo regenerates the whole preview. Nothing happens while no
        // view model is attached.
        viewModel?.CreatePreviewCommand.Execute(null);
    }

    private void SourceCsvHeaderComboBox_OnUnloaded(object sender, RoutedEventArgs e)
    {
        ComboBox cb = sender as ComboBox;
        
        if (cb != null)
        {
            cb.SelectionChanged -= DestinationColumnSelectionChanged;
        }
    }

    private void MappingGrid_OnLoaded(object sender, RoutedEventArgs e)
    {
        this.MappingGrid.SelectionChanged += MappingGrid_OnSelectionChanged;
    }

    private void MappingGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        DataGrid dg = sender as DataGrid;
        // CurrentItem is the row holding the current cell, not the selection list. A row that is
        // not an ImportColumnViewModel sets SelectedColumn to null.
        ViewModel.SelectedColumn = dg?.CurrentItem as ImportColumnViewModel;
    }

    private void MappingGrid_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // This undoes the Loaded subscription so the grid stops writing SelectedColumn once it is
        // unloaded.
        this.MappingGrid.SelectionChanged -= MappingGrid_OnSelectionChanged;
    }
}
