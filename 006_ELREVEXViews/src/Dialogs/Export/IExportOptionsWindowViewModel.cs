/*
 * Contract for an export options dialog model. It covers the export path, the export format and
 * CSV detail level chosen from their available lists, and free-text notes. The change-notification
 * events, HasErrors, GetErrors and ErrorsChanged are declared directly rather than inherited from
 * the framework interfaces. GetErrors yields ValidationResult items for a property name.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Dialogs.Export
{
    public interface IExportOptionsWindowViewModel
    {
        string ExportPath { get; set; }
        ObservableCollection<ExportFormat> AvailableFormats { get; }
        ExportFormat ExportFormat { get; set; }
        ObservableCollection<CsvDetailLevel> AvailableDetailLevels { get; }
        CsvDetailLevel SelectedCsvDetailLevel { get; set; }
        string ExportNotes { get; set; }

        bool HasErrors { get; }
        event PropertyChangedEventHandler PropertyChanged;
        event PropertyChangingEventHandler PropertyChanging;
        IEnumerable<ValidationResult> GetErrors(string propertyName);
        event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
