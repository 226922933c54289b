/*
 * Export options view model for guide lines, offering CSV, GPX, KML, GeoJSON and XML and
 * describing what each format will contain.
 */
using System;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Dialogs.Export;

public class GuideLineExportOptionsViewModel : ExportOptionsWindowViewModelBase<GuideLineVO>
{
    public GuideLineExportOptionsViewModel(ExportObjectsArgs<GuideLineVO> exportArgs) : base(exportArgs, [
        ExportFormat.Csv,
        ExportFormat.Gpx,
        ExportFormat.Kml,
        ExportFormat.GeoJson,
        ExportFormat.Xml
    ])
    {
        ExportTypeTitle = "Guide Line";
        SetExportNotes();
    }

    protected override void SetExportNotes()
    {
        // Only the format decides the note here; the CSV detail level is never consulted.
        switch (ExportFormat)
        {
            case ExportFormat.Gpx:
                // The \r\n splits each note into a summary line and a detail line.
                ExportNotes = $"Export a route in GPS Exchange Format (GPX) for each Guide Line\r\nwith start and end waypoints, Line Name, and coordinates";
                break;
            case ExportFormat.Kml:
                ExportNotes = $"Export a KML file with a LineString for each Guide Line\r\nRoute Name (Grid/Line Name) and start/end coordinates";
                break;
            case ExportFormat.GeoJson:
                ExportNotes = $"Export GeoJSON features with each Guide Line as a LineString\r\nRoute Name (Grid/Line Name), Is Tie flag, and start/end coordinates";
                break;
            case ExportFormat.Csv:
                ExportNotes = "Export CSV with the essential columns\r\nGridId,LineName,start/end coordinates and IsTie";
                break;
            case ExportFormat.Xml:
                ExportNotes = $"Export Guide Grids and Guide Lines in XML format";
                break;
            default:
                // Any format outside the five handled cases throws. If the args arrive with
                // another format, the constructor's SetExportNotes call throws as well.
                throw new ArgumentOutOfRangeException();
        }
    }
}
