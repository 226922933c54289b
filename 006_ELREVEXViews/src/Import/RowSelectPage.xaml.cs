/*
 * Backs the row-selection page of the import. On load, it stretches the last grid column of the
 * list so the columns fill the list's width. When the file-path box loses keyboard focus, it
 * resets the preview through the shared import view model.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for RowSelectPage.xaml
/// </summary>
public partial class RowSelectPage : UserControl
{
    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public RowSelectPage()
    {
        InitializeComponent();
    }
    
    private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
    {
        ListView listView = sender as ListView;
        GridView gView = listView?.View as GridView;
        // The index is null when the sender is not a ListView using a GridView, and the handler
        // then stops.
        int? lastColIndex = gView?.Columns.Count - 1;
        if (!lastColIndex.HasValue)
            return;

        if (listView.ActualWidth == Double.NaN)
        {
            listView.Measure(new System.Windows.Size(Double.PositiveInfinity, 
                Double.PositiveInfinity ));
        }
        // For example, a 500-wide list with other columns of 100 and 150 leaves 250 for the last
        // column.
        double remainingSpace = listView.ActualWidth;

        for (int i=0; i<gView.Columns.Count; i++)
        {
            if (i != lastColIndex)
            {
                remainingSpace -= gView.Columns[i].ActualWidth;
            }
        }

        // Math.Abs turns a shortfall into a positive width. If the other columns total 600 in a
        // 500-wide list, the result is -100, which becomes 100.
        gView.Columns[lastColIndex.Value].Width = Math.Abs(remainingSpace ); 
    }

    private void FilePathTextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        UniversalImportViewModel viewModel = this.ViewModel;
        // Leaving the path box runs ResetPreviewCommand with a null parameter. Nothing happens
        // without a view model.
        viewModel?.ResetPreviewCommand.Execute(null);
    }
}
