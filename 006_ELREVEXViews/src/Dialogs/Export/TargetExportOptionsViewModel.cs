/*
 * Export options view model for targets. GPX gets its own note, and every other format, including
 * KML and GeoJSON, is described by the CSV detail-level notes.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Dialogs.Export;

public class TargetExportOptionsViewModel : ExportOptionsWindowViewModelBase<TargetVO>
{
    public TargetExportOptionsViewModel(ExportObjectsArgs<TargetVO> exportArgs) : base(exportArgs, [
        ExportFormat.Csv,
        ExportFormat.Gpx,
        ExportFormat.Kml,
        ExportFormat.GeoJson
    ])
    {
        ExportTypeTitle = "Target";
        SetExportNotes();
        // SetExportNotes does not read this flag, so setting it after the notes leaves them
        // unchanged.
        ShowCsvDetailLevel = true;
    }

    protected override void SetExportNotes()
    {
        if (ExportFormat == ExportFormat.Gpx)
        {
            ExportNotes = $"Export a waypoint in GPS Exchange Format (GPX) for each target with its Name and position. \r\nThe XML Comment tag contains data on each sensor: Amplitude, Altitude, Bottom, Depth, and Notes";
        }
        else
        {
            // KML and GeoJSON also land here, so choosing them shows the CSV note for the current
            // detail level.
            switch (SelectedCsvDetailLevel)
            {
                case CsvDetailLevel.Basic:
                    ExportNotes = $"Export CSV with the essential columns.\r\nTarget Name, Mag Amplitude, Position, Altitude, Bottom and Notes";
                    break;
                case CsvDetailLevel.Detailed:
                    // Detailed output is per sensor, so it has no single Mag Amplitude column and
                    // lists Amplitude instead.
                    ExportNotes = $"Export CSV for each sensor.\r\nTarget Name, Amplitude, Position, Altitude, Bottom, Depth, Path Length, Duration, Magnetic Separation, Heading, Start and End Time, and Notes";
                    break;
                case CsvDetailLevel.Full:
                    ExportNotes = $"Export CSV with all available columns.\r\nTarget Name, Mag Amplitude, Position, Altitude, Bottom, Depth with all statistical data.\r\nPath Length, Duration, Magnetic Separation, Heading, Start and End Time, and Notes";
                    break;
                default:
                    ExportNotes = "Export CSV with the essential columns.\r\n";
                    break;
            }
        }
    }
}
