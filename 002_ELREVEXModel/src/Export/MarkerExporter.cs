/*
 * Writes a collection of markers to a file as GPX, CSV, KML or GeoJSON. Export checks that there
 * is something to write and deletes any existing file at the target path. It then hands the
 * arguments to one writer method chosen by the requested format, and finally auto-launches the
 * path. The CSV path builds one dynamic record per marker through ExportAsEssentialCsv, which is
 * protected so that an override of ExportAsCsv can reuse it. The CSV, KML and GeoJSON writers give
 * a marker with no Location a new GeoPoint, which changes the caller's objects, and the KML and
 * GeoJSON writers skip any marker whose latitude or longitude is NaN.
 */
using System.Dynamic;
using System.Globalization;
using System.IO;
using CsvHelper;
using GeoJSON.Text.Feature;
using GeoJSON.Text.Geometry;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;
using RolandK.Formats.Gpx;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using Point = GeoJSON.Text.Geometry.Point;

using static ELREVEX.Infrastructure.ExtensionMethods.StringExtensions;

using System.Text.Json;

namespace ELREVEX.Model.Export;

public class MarkerExporter : Exporter, IMarkerExporter
{
    public void Export(ExportObjectsArgs<MarkerVO> exportArgs)
    {
        // Warns and returns when the list is empty or when no element's runtime type is exactly
        // MarkerVO. Derived types do not satisfy the check, but one exact MarkerVO in the list
        // lets every element be exported.
        if (!exportArgs.Objects.Any()
            || exportArgs.Objects.All(o => o.GetType() != typeof(MarkerVO)))
        {
            User.Tell("No markers to export.", MessageTypes.Warning, false);
            return;
        }

        // overwrite if it exists
        if (File.Exists(exportArgs.FilePath))
            File.Delete(exportArgs.FilePath);

        switch (exportArgs.Format)
        {
            case ExportFormat.Gpx:
                ExportAsGpx(exportArgs);
                break;
            case ExportFormat.Csv:
                ExportAsCsv(exportArgs);
                break;
            case ExportFormat.Kml:
                ExportAsKml(exportArgs);
                break;
            case ExportFormat.GeoJson:
                ExportAsGeoJson(exportArgs);
                break;
            default:
                User.ShowMessageBox($"Unsupported export format. ({exportArgs?.Format})", "Export Error");
                break;
        }
        
        // Reads exportArgs.FilePath after the writer has run. The GeoJSON writer passes this field
        // by ref to Utils.GetFileStream, which can reassign it, so the launched path is whatever
        // that call left in it.
        exportArgs.FilePath.AutoLaunch(false);
    }

    private void ExportAsGpx(ExportObjectsArgs<MarkerVO> exportArgs)
    {
        // Create a new GPX file
        var gpxFile = new GpxFile();
        gpxFile.Creator = "Contoso BOB";

        // Add waypoints to the file
        foreach (var marker in exportArgs.Objects.OrderBy(l => l.GroupID))
        {
            List<GpxWaypoint> waypoint = new()
            {
                new()
                {
                    // Rounding to 8 decimals turns 12.3456789012 into 12.34567890.
                    Latitude = Math.Round(marker.Location.Latitude, 8), // 8 decimal places
                    Longitude = Math.Round(marker.Location.Longitude, 8), // 8 decimal places
                    Name = marker.Label, // waypoint name
                    Comment = marker.MarkerText // waypoint comment 
                }
            };
            // The list always holds exactly one waypoint, and only that element is added.
            gpxFile.Waypoints.Add(waypoint[0]);
        }

        // save the file to disk
        GpxFile.Save(gpxFile, exportArgs.FilePath);
    }

    /// <summary>
    /// Virtual so that a subclass can write its own records. With leaveOpen false, disposing the
    /// CsvWriter also disposes the StreamWriter, which flushes the rows to disk.
    /// </summary>
    public virtual void ExportAsCsv(ExportObjectsArgs<MarkerVO> exportArgs)
    {
        var records = new List<object>();
        ExportAsEssentialCsv(exportArgs.Objects.ToList(), records);

        using var writer = new StreamWriter(exportArgs.FilePath);
        using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false);
        csv.WriteRecords(records);
    }

    /// <summary>
    /// Appends one ExpandoObject per marker to records, and gives a marker with no Location a new
    /// GeoPoint. Every record gets the same 14 keys in the same order, so the columns line up
    /// across rows.
    /// </summary>
    protected void ExportAsEssentialCsv(List<MarkerVO> markers, List<object> records)
    {
        // Iterate through markers and create records to be stored in .csv
        foreach (var markerData in markers)
        {
            // Using expando object to dynamically include layback data if available
            // Otherwise we'd create a possibly empty element in the list with every iteration 
            var exp = new ExpandoObject();
            IDictionary<string, object> d = exp;

            // Ensure marker.Location is initialized
            markerData.Location ??= new GeoPoint();

            // Add basic properties
            d.Add("Date", markerData.SnapToPath ? markerData.Time.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) : "*");
            // Date and time are filled only for markers snapped to the path; other markers get "*"
            // in both columns. A time is written like 14:03:07.250.
            d.Add("Time", markerData.SnapToPath ? markerData.Time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) : "*");
            // Coordinates use fixed decimals under the invariant culture, so latitude 51.5 becomes
            // "51.500000" and easting 430000.12345 becomes "430000.123". A NaN value formats as
            // "NaN" and is turned into "*" further down.
            d.Add("Latitude", markerData.Location.Latitude.ToString("0.000000", CultureInfo.InvariantCulture));
            d.Add("Longitude", markerData.Location.Longitude.ToString("0.000000", CultureInfo.InvariantCulture));
            d.Add("Easting", markerData.Location.Easting.ToString("0.000", CultureInfo.InvariantCulture));
            d.Add("Northing", markerData.Location.Northing.ToString("0.000", CultureInfo.InvariantCulture));
            // A null zone string is written as "*".
            d.Add("Zone", markerData.Location.ZoneString ?? "*");
            d.Add("Marker Set", markerData.GroupName);
            d.Add("Label", markerData.Label);
            d.Add("Comment", markerData.MarkerText);
            d.Add("Snap to Path", markerData.SnapToPath ? "true" : "false");
            d.Add("Locked", markerData.IsLocked ? "true" : "false");

            // Check if marker.Payload is of type LaybackChangeVO
            if (markerData.Payload is LaybackChangeVO laybackData)
            {
                // Layback columns get values only when Payload is a LaybackChangeVO. Otherwise
                // both hold "*", so the column count stays fixed.
                d.Add("Layback Distance", laybackData.Distance.ToString("F3", CultureInfo.InvariantCulture));
                d.Add("Layback Offset", laybackData.Offset.ToString("F3", CultureInfo.InvariantCulture));
            }
            else
            {
                d.Add("Layback Distance", "*");
                d.Add("Layback Offset", "*");
            }

            // Replace "NaN" strings with "*" in the dictionary
            foreach (string key in d.Keys.ToList())
            {
                // The keys were copied with ToList so that the dictionary can be written inside
                // the loop. Only string values are rewritten.
                var pair = new KeyValuePair<string, object>(key, d[key]);
                if (pair.Value is string stringValue)
                {
                    d[pair.Key] = stringValue.Replace("NaN", "*");
                }
            }

            records.Add(exp);
        }
    }

    private void ExportAsKml(ExportObjectsArgs<MarkerVO> exportArgs)
    {
        var kml = new Kml();
        // A single folder holds every placemark and becomes the root feature of the document.
        var folder = new Folder { Name = "BOB Markers" };
        foreach (var marker in exportArgs.Objects)
        {
            marker.Location ??= new GeoPoint();

            var lat = marker.Location.Latitude;
            var lon = marker.Location.Longitude;

            // A marker with NaN latitude or longitude is skipped, so the KML can hold fewer
            // placemarks than markers given.
            if (lat.IsNaN() || lon.IsNaN()) continue;

            var point = new SharpKml.Dom.Point { Coordinate = new Vector(lat, lon) };
            // The placemark name joins group and label, e.g. "Set A" and "M1" give "Set A - M1";
            // the marker text becomes the description.
            var placemark = new Placemark
            {
                Geometry = point,
                Name = marker.GroupName + " - " + marker.Label,
                Description = new Description
                {
                    Text = marker.MarkerText
                }
            };
            folder.AddFeature(placemark);
        }

        kml.Feature = folder;
        var kmlFile = KmlFile.Create(kml, false);
        // File.Create creates or truncates the file, and the using disposes the stream after Save.
        using var stream = File.Create(exportArgs.FilePath);
        kmlFile.Save(stream);
    }

    private void ExportAsGeoJson(ExportObjectsArgs<MarkerVO> exportArgs)
    {
        var gjson = new FeatureCollection();

        foreach (var marker in exportArgs.Objects)
        {
            marker.Location ??= new GeoPoint();

            var lat = marker.Location.Latitude;
            var lon = marker.Location.Longitude;

            if (lat.IsNaN() || lon.IsNaN()) continue;

            var point = new GeoJSON.Text.Geometry.Point(new GeoJSON.Text.Geometry.Position(lat, lon));
            // Unlike the KML placemark, each feature carries the group ID, colour code and the
            // snap and lock flags as properties.
            var properties = new Dictionary<string, object>
            {
                { "Label", marker.Label },
                { "MarkerText", marker.MarkerText },
                { "GroupName", marker.GroupName },
                { "GroupID", marker.GroupID },
                { "GroupColorCode", marker.GroupColorCode },
                { "SnapToPath", marker.SnapToPath },
                { "IsLocked", marker.IsLocked }
            };
            var feature = new GeoJSON.Text.Feature.Feature(point, properties, marker.GroupName + " - " + marker.Label);
            gjson.Features.Add(feature);
        }

        // The whole collection is serialized in one call before any file is opened.
        var json = JsonSerializer.Serialize(gjson);
        
        // GetFileStream may reassign exportArgs.FilePath through ref. When it yields null, no
        // writer is created and the method returns without writing.
        using (var stream = Utils.GetFileStream(ref exportArgs.FilePath, FileMode.Create))
        using (var file = stream == null ? null : new StreamWriter(stream))
        {
            if (file == null) return;
            file.Write(json);
            file.Close();
        }
    }
}
