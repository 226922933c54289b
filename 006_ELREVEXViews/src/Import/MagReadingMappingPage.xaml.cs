/*
 * Binds a column-mapping page to the shared import view model that it keeps in its DataContext,
 * and loads the mapped and unmapped header styles once at construction. When a destination column
 * selection changes, the page asks the view model to rebuild its preview. Two collection-view
 * filter handlers narrow what the XAML lists show. Properties are kept only when they are visible.
 * Import columns are kept only when their mapped property comes from one of five reading
 * value-object types.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Unity;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for MagReadingMappingPage.xaml
/// </summary>
public partial class MagReadingMappingPage : UserControl, IComponentConnector, IStyleConnector
{
    private readonly IUnityContainer _container;
    /// <summary>
    /// The getter returns null whenever DataContext holds anything other than a
    /// UniversalImportViewModel, so callers guard it with ?..
    /// </summary>
    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public System.Windows.Style MappedColumnHeaderStyle { get; set; }
    public System.Windows.Style UnmappedColumnHeaderStyle { get; set; }

    public MagReadingMappingPage()
    {
        InitializeComponent();
        // Resources are looked up only after InitializeComponent has loaded the XAML. FindResource
        // throws if either key cannot be found.
        FindResources();
    }

    private void FindResources()
    {
        MappedColumnHeaderStyle = (System.Windows.Style)FindResource("MappedColumnHeaderStyle");
        UnmappedColumnHeaderStyle = (System.Windows.Style)FindResource("UnmappedColumnHeaderStyle");
    }

    private void MappingPage_OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        // to find out where this event is coming from
        var vm = DataContext;
    }

    private void DestinationColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UniversalImportViewModel viewModel = this.ViewModel;
        // The command runs with a null parameter. Nothing happens while no view model is attached.
        viewModel?.CreatePreviewCommand.Execute(null);
    }

    private void PropertiesSource_OnFilter(object sender, FilterEventArgs e)
    {
        PropInfoVM propInfo = e.Item as PropInfoVM;
        // An item whose IsVisible is false is excluded from the filtered view.
        e.Accepted = propInfo.IsVisible;
    }

    private void ImportColumnsSource_OnFilter(object sender, FilterEventArgs e)
    {
        if (e.Item is ImportColumnViewModel importCol)
        {
            // A column with no mapped property turns every comparison into null versus a type, so
            // it is rejected. Items that are not ImportColumnViewModel leave Accepted at its
            // default of true. ReflectedType is the type the PropertyInfo was obtained through, so
            // the check depends on how the property was looked up.
            e.Accepted = 
                importCol.VoPropertyInfo?.PropInfo.ReflectedType == typeof(MagReadingVO) ||
                importCol.VoPropertyInfo?.PropInfo.ReflectedType == typeof(MagSensorReadingVO) ||
                importCol.VoPropertyInfo?.PropInfo.ReflectedType == typeof(AltimeterReadingVO) ||
                importCol.VoPropertyInfo?.PropInfo.ReflectedType == typeof(DepthSensorReadingVO) ||
                importCol.VoPropertyInfo?.PropInfo.ReflectedType == typeof(TiltSensorReadingVO);
        }
    }
}
