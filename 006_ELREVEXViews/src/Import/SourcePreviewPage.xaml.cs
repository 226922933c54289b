/*
 * Backs the source preview page. When its list loads, the handler widens the last grid column to
 * the width left after all the other columns.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for SourcePreviewPage.xaml
/// </summary>
public partial class SourcePreviewPage : UserControl
{
    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public SourcePreviewPage()
    {
        InitializeComponent();
    }
    
    private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
    {
        ListView listView = sender as ListView;
        GridView gView = listView?.View as GridView;
        // The index is null unless the sender is a ListView whose View is a GridView.
        int? lastColIndex = gView?.Columns.Count - 1;
        if (!lastColIndex.HasValue)
            return;

        if (listView.ActualWidth == Double.NaN)
        {
            listView.Measure(new System.Windows.Size(Double.PositiveInfinity, 
                Double.PositiveInfinity ));
        }
        // Every column except the last is subtracted from the list's rendered width.
        double remainingSpace = listView.ActualWidth;

        for (int i=0; i<gView.Columns.Count; i++)
        {
            if (i != lastColIndex)
            {
                remainingSpace -= gView.Columns[i].ActualWidth;
            }
        }

        // With a 400-wide list and other columns of 120 and 80, the last column becomes 200.
        gView.Columns[lastColIndex.Value].Width = Math.Abs(remainingSpace ); 
    }
}
