using System;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Interfaces.Dialogs;

namespace ELREVEX.Views.Dialogs.Export;

public class GuideLineExportOptionsViewModel : ExportOptionsWindowViewModelBase<GuideLineVO>
{
    /// <summary>
    /// These five formats are the only values SetExportNotes accepts; any other format throws.
    /// </summary>
    public GuideLineExportOptionsViewModel(ExportObjectsArgs<GuideLineVO> exportArgs) : base(exportArgs, [
        ExportFormat.CSV,
        ExportFormat.GPX,
        ExportFormat.KML,
        ExportFormat.GeoJSON,
        ExportFormat.XML
    ])
    {
        ExportTypeTitle = "Guide Line";
        // The base constructor sets ExportFormat before ExportTypeTitle is assigned, so the notes
        // are set again here once construction finishes.
        SetExportNotes();
    }

    protected override void SetExportNotes()
    {
        // The CSV detail level is ignored here, so one CSV note covers every level.
        switch (ExportFormat)
        {
            case ExportFormat.GPX:
                ExportNotes = $"Export a route in GPS Exchange Format (GPX) for each Guide Line\r\nwith start and end waypoints, Line Name, and coordinates";
                break;
            case ExportFormat.KML:
                ExportNotes = $"Export a KML file with a LineString for each Guide Line\r\nRoute Name (Grid/Line Name) and start/end coordinates";
                break;
            case ExportFormat.GeoJSON:
                ExportNotes = $"Export GeoJSON features with each Guide Line as a LineString\r\nRoute Name (Grid/Line Name), Is Tie flag, and start/end coordinates";
                break;
            case ExportFormat.CSV:
                ExportNotes = "Export CSV with the essential columns\r\nGridId,LineName,start/end coordinates and IsTie";
                break;
            case ExportFormat.XML:
                ExportNotes = $"Export Guide Grids and Guide Lines in XML format";
                break;
            default:
                // Reached only if a format outside the list passed to the base is selected.
                throw new ArgumentOutOfRangeException();
        }
    }
}
