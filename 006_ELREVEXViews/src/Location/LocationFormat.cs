/*
 * Defines the two location formats as shared instances, LatLon with Id 0 and UTM with Id 1;
 * Formats lists them in that order, which the editor's menu tags index.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ELREVEX.Views.Location;

[DebuggerDisplay("{Id}-{ShortName}")]
public class LocationFormat : NamedFormat
{
    public LocationFormat(int id, string shortName, string name) : base(id, shortName, name)
    {
    }
    public static readonly LocationFormat LatLon = new(0, "LatLon", "Latitude, Longitude");
    public static readonly LocationFormat Utm = new(1, "UTM", "UTM");

    public static List<LocationFormat> Formats = [LatLon, Utm];
}
