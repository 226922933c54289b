using System.Collections.Generic;
using System.Diagnostics;
using ELREVEX.Views.Location;

namespace DMSEntry;

/// <summary>
/// The three ways an angle (latitude or longitude) is entered and shown: degrees minutes seconds,
/// degrees decimal minutes and decimal degrees.
/// </summary>
[DebuggerDisplay("{Id}-{ShortName}")]
public class AngleFormat : NamedFormat
{
    public AngleFormat(int id, string shortName, string name) : base(id, shortName, name)
    {
    }

    public static readonly AngleFormat Dms = new(0, "DMS", "Degrees Minutes Seconds");
    public static readonly AngleFormat Ddm = new(1, "DMM", "Degrees Decimal Minutes");
    public static readonly AngleFormat Deg = new(2, "DDD", "Decimal Degrees");

    /// <summary>
    /// Each format's Id is its index here, the order of DmsEntry's menu Tags.
    /// </summary>
    public static List<AngleFormat> Formats = [Dms, Ddm, Deg];
}
