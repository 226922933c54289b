/*
 * Code-behind for the multi-image export dialog. It binds ExportMapArgs as its DataContext and
 * recomputes Dpi from FontScale, with no aspect-ratio handling.
 */
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Dialogs.ExportMap;

/// <summary>Interaction logic for ExportImagesDialog.xaml</summary>
public partial class ExportImagesDialog
{
    public ExportImagesDialog()
    {
        InitializeComponent();
    }

    public ExportMapArgs Args
    {
        get => (ExportMapArgs)DataContext;
        set
        {
            DataContext = value;
            value.PropertyChanged += Args_PropertyChanged;
        }
    }

    private void Args_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Detaching during the update keeps the Dpi change from re-entering this handler.
        Args.PropertyChanged -= Args_PropertyChanged;
        switch (e.PropertyName)
        {
            case nameof(ExportMapArgs.FontScale):
                // A 100 font scale maps to 96 DPI, and 200 maps to 192.
                Args.Dpi = 96 * Args.FontScale / 100;
                break;
        }
        Args.PropertyChanged += Args_PropertyChanged;
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
