/*
 * Hosts the main altimeter selection control. If no view model was given, one is resolved from the
 * Unity container after initialization, except in the designer.
 */
using System;
using System.Windows.Controls;
using Unity;

namespace ELREVEX.Views.Dialogs.MainAltSelectDialog;
/// <summary>
/// Interaction logic for MainAltSelect.xaml
/// </summary>
public partial class MainAltSelect : UserControl
{
    private readonly IUnityContainer _container;
    public MainAltimeterSelectVM ViewModel
    {
        get => DataContext as MainAltimeterSelectVM;
        set => DataContext = value;
    }

    public MainAltSelect(IUnityContainer container)
    {
        _container = container;
        InitializeComponent();
    }

    public MainAltSelect()
    {
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Checked first, so the container is never used in design mode.
        if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

        // A DataContext of another type also counts as missing, since the cast gives null, and it
        // is replaced.
        if (ViewModel == null)
            ViewModel = _container.Resolve<MainAltimeterSelectVM>();
    }
}
