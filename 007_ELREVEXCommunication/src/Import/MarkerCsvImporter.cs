using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using CsvHelper;

namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports Markers from a CSV file
/// </summary>
public class MarkerCsvImporter : CsvImporter<MarkerVO>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MarkerCsvImporter"/> class.  Specialization of the CsvReader to specifically read a Marker from a CSV file.
    /// </summary>
    /// <param name="model">IMarker model holding the repository into which to place any parsed rows as markers.</param>
    /// <param name="reporter">ImportReporter object for reporting errors and progress during the import process.</param>
    public MarkerCsvImporter(IMarker model, IImportReporter reporter) : base(reporter)
    {
        Model = model;
        Reporter = reporter;
        ObjectName = "Marker";
    }
    public IMarker Model { get; }

    /// <summary>
    /// A template method to validate and possibly apply the deserialized Marker
    /// </summary>
    /// <param name="marker">The Marker that has just been deserialized from the file</param>
    /// <returns>True if marker was valid, otherwise false</returns>
    protected override bool ApplyVO(MarkerVO marker)
    {
        if (!Model.CanAdd(marker))
            return false;
        Model.AddMarker(marker);
        return true;
    }

    /// <summary>
    /// Parses an incoming row and converts it to a Marker
    /// </summary>
    /// <param name="csv">The CsvReader reading the incoming fields.  The format within the header names and types are embedded.</param>
    /// <returns>A Marker object</returns>
    /// <exception cref="CsvHelper.MissingFieldException">If a mandatory marker is missing (e.g. Location)</exception>
    protected override MarkerVO LoadVO(CsvReader csv)
    {
        DateTime? start = default;
        GeoPoint? location = default;

        // Every field is read with TryGetField, so an absent column leaves its string null. Only
        // the checks below decide whether the row is rejected.
        csv.TryGetField("Date", out string? dateField);
        csv.TryGetField("Time", out string? timeField);

        csv.TryGetField("Latitude", out string? latField);
        csv.TryGetField("Longitude", out string? lonField);

        csv.TryGetField("Zone", out string? zone);
        csv.TryGetField("Easting", out string? eastField);
        csv.TryGetField("Northing", out string? northField);

        csv.TryGetField("Label", out string? label);
        csv.TryGetField("Comment", out string? comment);
        csv.TryGetField("Marker Set", out string? markerSet);

        csv.TryGetField("Snap to Path", out string? snapStr);
        // A missing or null column means false. ToBool is only called on a value that is present.
        var snapToPath = snapStr != null && snapStr.ToBool();
        csv.TryGetField("Locked", out string? lockStr);
        var isLocked = lockStr != null && lockStr.ToBool();

        csv.TryGetField("Layback Distance", out string? distStr);
        csv.TryGetField("Layback Offset", out string? offsetStr);

        // A "*" in either column counts as no time at all, the same as an empty cell. Both columns
        // are needed to form a start time.
        if (!dateField.IsNullOrEmpty() && !timeField.IsNullOrEmpty() && dateField != "*" && timeField != "*")
            start = (dateField + " " + timeField).ToUtc();

        // Latitude/longitude wins when both parse. Zone/easting/northing is only tried as the
        // fallback, and it also needs a non-empty zone.
        if (double.TryParse(latField, out var latitude) &&
            double.TryParse(lonField, out var longitude) &&
            !latitude.IsNaN() && !longitude.IsNaN())
        {
            location = new GeoPoint(latitude, longitude);
        }
        else if (double.TryParse(eastField, out var easting) && double.TryParse(northField, out var northing) &&
                 !zone.IsNullOrEmpty() && !easting.IsNaN() && !northing.IsNaN())
        {
            location = new GeoPoint(zone!, easting, northing);
        }

        // A path marker is placed by its time, so a missing date or time rejects the row, even
        // when a location was parsed.
        if (snapToPath && start == null)
            throw new CsvHelper.MissingFieldException(
                csv.Context,
                "Markers that snap to path must have a date and time.");

        // A marker needs at least one of a position or a time. A row with neither is rejected
        // rather than added with default values.
        if (location == null && start == null)
            throw new CsvHelper.MissingFieldException(
                csv.Context,
                "Neither location nor a date-time were found.");
        
        LaybackChangeVO? layback = null;
        // A layback is only taken when both distance and offset parse as numbers. If only one is
        // given, it is ignored without an error.
        if (double.TryParse(distStr, out var dist) && double.TryParse(offsetStr, out var offset) &&
            !dist.IsNaN() && !offset.IsNaN())
        {
            if (start == null)
                throw new CsvHelper.MissingFieldException(
                    csv.Context,
                    "Layback specified without a date time.");

            // A layback forces snap-to-path, even when the "Snap to Path" column said false.
            snapToPath = true;
            layback = new LaybackChangeVO((DateTime) start, 0, 0)
            {
                Distance = dist,
                Offset = offset
            };
        }

        // Missing text columns fall back to defaults ("Marker" for the label, empty text
        // otherwise). A marker with no time gets DateTime.MinValue.
        return new MarkerVO()
        {
            Time = start ?? DateTime.MinValue,
            Label = label ?? "Marker",
            MarkerText = comment ?? "",
            GroupName = markerSet ?? "",
            SnapToPath = snapToPath,
            IsLocked = isLocked,
            Location = location,
            Payload = layback
        };
    }

    /// <summary>
    /// Used to print a marker object
    /// </summary>
    /// <param name="vo">The marker to print</param>
    /// <returns>A pretty string representing the marker</returns>
    protected override string PrettyPrintObject(MarkerVO vo)
    {
        var s = vo.Location == null ? "" : "at " + vo.Location?.LatLonString;
        return $"marker \"{vo.Label}\" at {vo.Time:dd-MMM-yyyy HH:mm:ss.fff} {s}";
    }

    /// <summary>
    /// Used to report markers in error that were not saved. 
    /// </summary>
    /// <param name="vo">The marker that was not saved</param>
    public override void ReportUnsavedObject(MarkerVO vo)
    {
        // Snap-to-path markers get their own message because the likely failure is that no path
        // covers their time.
        if (vo.SnapToPath)
        {
            Reporter.ReportLineError($"{ObjectName} not saved. No path in survey to place path marker on. " +
                                     PrettyPrintObject(vo));
            return;
        }
        Reporter.ReportLineError($"{ObjectName} not saved.  " + PrettyPrintObject(vo));
    }
}
