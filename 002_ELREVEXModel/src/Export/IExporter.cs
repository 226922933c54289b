/*
 * Exporter contract combining settable options, a geo calculator, an optional cancellation
 * callback, a progress event and a parameterless Export that returns a bool.
 */
using System.ComponentModel;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Model.Export;

public interface IExporter
{
    event ProgressChangedEventHandler? ProgressChanged;

    Func<bool>? CheckIfCancelRequested { get; set; }
    ExportOptions ExportOptions { get; set; }
    IGeoCalculator GeoCalculator { get; set; }
    bool Export();
}
