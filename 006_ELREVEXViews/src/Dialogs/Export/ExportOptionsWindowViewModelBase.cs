/*
 * Base view model for an export options dialog that keeps no selection state of its own. It reads
 * and writes one ExportObjectsArgs instance, so choices made in the dialog land in the args object
 * the caller passed in. Subclasses supply the formats they allow and override SetExportNotes.
 * SetExportNotes runs whenever the format or CSV detail level actually changes, and it refreshes
 * the descriptive text shown for the current choice.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;

namespace ELREVEX.Views.Dialogs.Export;

/// <summary>
/// View model for exporting data to KML, CSV, or GPX formats
/// </summary>
public abstract partial class ExportOptionsWindowViewModelBase<T> : ObservableValidator, IExportOptionsWindowViewModel
{
    private ExportObjectsArgs<T> _exportArgs;
    [ObservableProperty]
    private string _exportTypeTitle;
    [ObservableProperty]
    private bool _showCsvDetailLevel;
    [ObservableProperty]
    private string _exportNotes;

    protected abstract void SetExportNotes();

    public ExportObjectsArgs<T> ExportArgs => _exportArgs;

    /// <summary>
    /// The constructor replaces this default list with the formats the subclass passes.
    /// </summary>
    public ObservableCollection<ExportFormat> AvailableFormats { get; init; } =
    [
        ExportFormat.Csv,
        ExportFormat.Gpx,
        ExportFormat.Kml
    ];

    public ObservableCollection<CsvDetailLevel> AvailableDetailLevels { get; } =
    [
        CsvDetailLevel.Basic,
        CsvDetailLevel.Detailed,
        CsvDetailLevel.Full
    ];

    /// <summary>
    /// Assigning ExportFormat here writes the value the args already hold, so SetProperty reports
    /// no change and SetExportNotes is not called. Each subclass therefore calls it itself.
    /// </summary>
    public ExportOptionsWindowViewModelBase(ExportObjectsArgs<T> exportArgs, IEnumerable<ExportFormat> availableFormats)
    {
        // A null argument yields fresh default args, so the property accessors below never
        // dereference null.
        _exportArgs = exportArgs ?? new ExportObjectsArgs<T>();
        AvailableFormats = new ObservableCollection<ExportFormat>(availableFormats);
        // Initialize export format from args
        ExportFormat = _exportArgs.Format;
    }

    /// <summary>
    /// Gets or sets the export file path
    /// </summary>
    public string ExportPath
    {
        get => _exportArgs.FilePath;
        // SetProperty compares against the args value, writes through the static callback and
        // raises PropertyChanged for ExportPath only when the value differs.
        set => SetProperty(_exportArgs.FilePath, value, _exportArgs, static (args, path) => args.FilePath = path);
    }

    /// <summary>
    /// Gets or sets the selected export format
    /// </summary>
    public ExportFormat ExportFormat
    {
        get => _exportArgs.Format;
        set
        {
            // Notes are recomputed only on a real change; re-selecting the current format does
            // nothing.
            if (SetProperty(_exportArgs.Format, value, _exportArgs, static (args, format) => args.Format = format))
                SetExportNotes();
        }
    }

    /// <summary>
    /// Generates SelectExportFormatCommand, which lets the view pass a format as the command
    /// parameter.
    /// </summary>
    [RelayCommand]
    private void SelectExportFormat(ExportFormat format)
    {
        ExportFormat = format;
    }

    /// <summary>
    /// Gets or sets the selected detail level for CSV export
    /// </summary>
    public CsvDetailLevel SelectedCsvDetailLevel
    {
        get => _exportArgs.CsvDetailLevel;
        set
        {
            if (SetProperty(_exportArgs.CsvDetailLevel, value, _exportArgs, static (args, detailed) => args.CsvDetailLevel = detailed)) 
                SetExportNotes();
        }
    }

    // IExportOptionsWindowViewModel implementation
    IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IExportOptionsWindowViewModel.GetErrors(string propertyName)
    {
        // Forwards to ObservableValidator.GetErrors for the named property.
        return GetErrors(propertyName);
    }
}
