/*
 * Shows the CSV records in a grid with one text column per CSV header, and styles and labels the
 * columns that are mapped to a target property. Columns are rebuilt on load, when CsvRecords
 * changes and when the view model raises RequestCreatePreview; both events are subscribed whenever
 * a non-null DataContext is set. The two header styles come from resources at construction.
 */
using ELREVEX.Views.Import.Wizard.MappingDetail;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Unity;

namespace ELREVEX.Views.Import.Wizard;

/// <summary>
/// Displays a preview of the csv records, marking the columns that are mapped
/// </summary>
public partial class ImportPreviewDataGrid : UserControl
{
    private readonly IUnityContainer _container;

    #region Properties

    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    public Style MappedColumnHeaderStyle { get; set; }

    public Style UnmappedColumnHeaderStyle { get; set; }

    #endregion

    #region Constructors

    public ImportPreviewDataGrid()
    {
        InitializeComponent();
        FindResources();
    }

    private void FindResources()
    {
        MappedColumnHeaderStyle = (Style)FindResource("MappedColumnHeaderStyle");
        UnmappedColumnHeaderStyle = (Style)FindResource("UnmappedColumnHeaderStyle");
    }

    #endregion


    private void MappingPage_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext == null)
        {
            return;
        }

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ViewModel.RequestCreatePreview += ViewModel_RequestCreatePreview;
    }

    private void ViewModel_RequestCreatePreview(object sender, EventArgs e)
    {
        CreatePreview();
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.CsvRecords))
        {
            CreatePreview();
        }
    }

    private void CreatePreview()
    {
        // Nothing is built until the grid has an item source, so a call before the records are
        // bound does nothing.
        if (PreviewDataGrid.ItemsSource == null)
        {
            return;
        }

        // Columns are cleared first so repeated rebuilds do not duplicate them.
        PreviewDataGrid.Columns.Clear();

        foreach (var csvHeaderVM in ViewModel.CsvHeaders)
        {
            DataGridTextColumn column = new()
            {
                Header = csvHeaderVM.Name,
                Width = DataGridLength.Auto,
                HeaderStyle = UnmappedColumnHeaderStyle,
                Binding = new Binding(csvHeaderVM.RecordIndex.ToString()),
            };

            // The first column mapping whose source header has the same record index decides
            // whether this column counts as mapped.
            var colVM = ViewModel.ColumnVMs.FirstOrDefault(
                x => x.SourceCSVHeader?.RecordIndex == csvHeaderVM.RecordIndex);
            if (colVM?.VoPropertyInfo != null)
            {
                // A header "Lat" mapped to "Latitude" shows as three lines: Lat, an arrow,
                // Latitude.
                column.Header += "\r\n↓\r\n" + colVM.VoPropertyInfo.Name;
                column.HeaderStyle = MappedColumnHeaderStyle;
            }

            PreviewDataGrid.Columns.Add(column);
        }
    }

    private void ImportPreviewDataGrid_OnLoaded(object sender, RoutedEventArgs e)
    {
        CreatePreview();
    }
}
