/*
 * Builds its content in code: the altimeter selection control is resolved from the Unity container
 * and placed in row 0 of RootGrid.
 */
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace ELREVEX.Views.Dialogs.MainAltSelectDialog;
/// <summary>
/// Interaction logic for MainAltSelectWindow.xaml
/// </summary>
public partial class MainAltSelectWindow : Window
{
    private readonly IUnityContainer _container;
    public MainAltSelectWindow(IUnityContainer container)
    {
        _container = container;
        this.InitializeComponent();
        var mainAltSelect = _container.Resolve<MainAltSelect>();
        RootGrid.Children.Add(mainAltSelect);
        Grid.SetRow(mainAltSelect, 0);
    }
}
