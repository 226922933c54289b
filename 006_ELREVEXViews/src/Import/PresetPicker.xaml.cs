/*
 * Hosts the preset picker, exposing its DataContext as the shared import view model, with no logic
 * beyond loading its XAML.
 */
using System.Windows.Controls;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for PresetPicker.xaml
/// </summary>
public partial class PresetPicker : UserControl
{
    private readonly IUnityContainer _container;
    
    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public PresetPicker()
    {
        InitializeComponent();
    }
}
