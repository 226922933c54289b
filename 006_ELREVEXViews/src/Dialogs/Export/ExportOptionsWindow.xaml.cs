/*
 * A modal dialog that keeps its view model in DataContext; ViewModel gives null when DataContext
 * is not an IExportOptionsWindowViewModel.
 */
using System.Windows;

namespace ELREVEX.Views.Dialogs.Export;

/// <summary>
/// Interaction logic for ExportOptions.xaml
/// </summary>
public partial class ExportOptionsWindow : Window
{
    public IExportOptionsWindowViewModel ViewModel
    {
        get => DataContext as IExportOptionsWindowViewModel;
        set => DataContext = value;
    }
    public ExportOptionsWindow()
    {
        InitializeComponent();
    }

    public ExportOptionsWindow(IExportOptionsWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void ExportButton_OnClick(object sender, RoutedEventArgs e)
    {
        // On a window opened with ShowDialog, setting DialogResult closes it, and ShowDialog then
        // returns true.
        DialogResult = true;
    }
}
