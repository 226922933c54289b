/*
 * Export options view model for markers, offering CSV, GPX, KML and GeoJSON. It picks the note
 * first by format and then, for CSV, by detail level.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Dialogs.Export;

public class MarkerExportOptionsViewModel : ExportOptionsWindowViewModelBase<MarkerVO>
{
    public MarkerExportOptionsViewModel(ExportObjectsArgs<MarkerVO> exportArgs) : base(exportArgs, [
        ExportFormat.Csv,
        ExportFormat.Gpx,
        ExportFormat.Kml,
        ExportFormat.GeoJson
    ])
    {
        ExportTypeTitle = "Marker";
        // ShowCsvDetailLevel is not set here, so for markers it keeps its default false.
        SetExportNotes();
    }

    protected override void SetExportNotes()
    {
        if (ExportFormat == ExportFormat.Gpx)
        {
            ExportNotes = $"Export a waypoint in GPS Exchange Format (GPX) for each marker\r\nwith its Label, Comment, and Position (Latitude/Longitude)";
        }
        else if (ExportFormat == ExportFormat.Kml)
        {
            ExportNotes = $"Export a KML file with a placemark for each marker\r\nMarker Set Name, Label, Comment (MarkerText), and Position (Latitude/Longitude)";
        }
        else if (ExportFormat == ExportFormat.GeoJson)
        {
            ExportNotes = $"Export GeoJSON features with each marker as a point\r\nLabel, Comment (MarkerText), Marker Set (Group Name, Group ID, Color Code), Snap to Path, Locked status, and Position (Latitude/Longitude)";
        }
        else
        {
            // Every format other than the three above, CSV included, reaches this branch, and the
            // note depends on SelectedCsvDetailLevel.
            switch (SelectedCsvDetailLevel)
            {
                case CsvDetailLevel.Basic:
                    // The three detail-level notes differ only in their first sentence; the column
                    // list text is identical.
                    ExportNotes = $"Export CSV with essential marker columns.\r\nDate, Time, Position (Latitude, Longitude, Easting, Northing, Zone), Marker Set, Label, Comment, Snap to Path, Locked, Layback Distance, and Layback Offset";
                    break;
                case CsvDetailLevel.Detailed:
                    ExportNotes = $"Export CSV with detailed marker columns.\r\nDate, Time, Position (Latitude, Longitude, Easting, Northing, Zone), Marker Set, Label, Comment, Snap to Path, Locked, Layback Distance, and Layback Offset";
                    break;
                case CsvDetailLevel.Full:
                    ExportNotes = $"Export CSV with all marker columns.\r\nDate, Time, Position (Latitude, Longitude, Easting, Northing, Zone), Marker Set, Label, Comment, Snap to Path, Locked, Layback Distance, and Layback Offset";
                    break;
                default:
                    // Reached only for a detail level outside Basic, Detailed and Full, such as an
                    // undefined enum value; the note then has just its heading line.
                    ExportNotes = "Export CSV with essential marker columns.\r\n";
                    break;
            }
        }
    }
}
