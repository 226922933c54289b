/*
 * Names a WPF DashStyle by matching its dash array against the predefined DashStyles, and falls
 * back to Unknown.
 */
using System.Windows.Media;

namespace ELREVEX.Infrastructure.ExtensionMethods;

/// <summary>
/// Adds a readable ToString(), since System.Windows.Media.DashStyle doesn't name the standard styles
/// </summary>
public static class DashStyleEx
{
    public static string ToString(this DashStyle dashStyle)
    {
        // Only Dashes is compared, so Offset is ignored and any empty array reads as Solid.
        if (dashStyle.Dashes.Count == 0) return "Solid";
        if (DoubleCollectionMatches(dashStyle.Dashes, DashStyles.Dash.Dashes)) return "Dash";
        if (DoubleCollectionMatches(dashStyle.Dashes, DashStyles.Dot.Dashes)) return "Dot";
        if (DoubleCollectionMatches(dashStyle.Dashes, DashStyles.DashDot.Dashes)) return "DashDot";
        if (DoubleCollectionMatches(dashStyle.Dashes, DashStyles.DashDotDot.Dashes)) return "DashDotDot";
        return "Unknown";
    }

    /// <summary>
    /// Elements must be exactly equal, so 2 and 2.0000001 do not match.
    /// </summary>
    public static bool DoubleCollectionMatches(DoubleCollection dc1, DoubleCollection dc2)
    {
        if (dc1.Count != dc2.Count) return false;
        for (var i = 0; i < dc1.Count; i++)
        {
            if (dc1[i] != dc2[i])
                return false;
        }
        return true;
    }
}
