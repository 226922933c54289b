using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using DMSEntry;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Views.Location;

namespace ELREVEX.Views.Utilities;

/// <summary>
/// Provides clipboard operations with retry logic and error handling.
/// </summary>
public static class ClipboardHelper
{
    /// <summary>
    /// Copies a geographic point to clipboard in tab-separated format.
    /// </summary>
    public static string CopyTabbedLocationToClipboard(this GeoPoint loc)
    {
        // Unlike the other overloads, a null location returns empty without showing a message.
        if (loc is null)
            return "";
        if (!loc.IsValid())
        {
            MessageBox.Show("Location not available.");
            return "";
        }
        // Header row plus one value row. Every comma, including any inside the values, becomes a
        // tab so the fields paste into separate cells.
        return SetText(
            $"Latitude,Longitude,Zone,Easting,Northing\r\n{loc.Latitude:F8},{loc.Longitude:F8},{loc.ZoneString},{loc.Easting:F3},{loc.Northing:F3}"
                .Replace(",", "\t"));
    }

    /// <summary>
    /// Copies a geographic point to clipboard using the user's preferred format from settings.
    /// Delegates to format-specific method.
    /// </summary>
    public static string CopyLocationToClipboard(GeoPoint loc)
    {
        if (loc is null || !loc.IsValid())
        {
            MessageBox.Show("Location not available.");
            return "";
        }

        var locFormat = UserSettings.Default.LocationFormat;
        // The stored short name is looked up among the angle formats first, then the location
        // formats. If neither matches, the format is null and the plain decimal branch is used.
        var selectedFormat =
            AngleFormat.Formats.FirstOrDefault(f => f.ShortName == locFormat) as NamedFormat ??
            LocationFormat.Formats.FirstOrDefault(f => f.ShortName == locFormat);
        // Spaces become tabs, so "UTM ..." pastes into separate cells.
        return SetText(ToFormattedString(loc, selectedFormat).Replace(" ", "\t") ?? "");
    }

    /// <summary>
    /// Copies a geographic point to clipboard using a specific format (DMS, DDM, or UTM).
    /// </summary>
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public static string CopyLocationToClipboard(GeoPoint loc, NamedFormat format)
    {
        if (loc is null || !loc.IsValid())
        {
            MessageBox.Show("Location not available.");
            return "";
        }

        return SetText(ToFormattedString(loc, format));
    }

    /// <summary>
    /// Converts a geographic point to formatted string based on selected format.
    /// </summary>
    public static string ToFormattedString(GeoPoint gp, NamedFormat selectedFormat)
    {
        string clipBoardText;
        
        // The fallback "0.########" drops trailing zeros but keeps the leading zero: 0.5 gives
        // "0.5" and 0 gives "0".
        if (selectedFormat == AngleFormat.Dms)
            clipBoardText = gp.Latitude.ToDmsString()
                + "\t"
                + gp.Longitude.ToDmsString();
        else if (selectedFormat == AngleFormat.Ddm)
            clipBoardText = gp.Latitude.ToDdmString()
                + "\t"
                + gp.Longitude.ToDdmString();
        else if (selectedFormat == LocationFormat.Utm) clipBoardText = "UTM " + gp.UtmString;
        else
            clipBoardText = gp.Latitude.ToString("0.########")
                + "\t"
                + gp.Longitude.ToString("0.########");

        return clipBoardText;
    }

    /// <summary>
    /// Sets clipboard text with automatic retry logic.
    /// </summary>
    public static string SetText(string text)
    {
        try
        {
            // A failure here usually means another process holds the clipboard, so there is one
            // retry after 100 ms, without clearing first.
            Clipboard.Clear();
            Clipboard.SetText(text);
            return text;
        }
        catch (Exception)
        {
            Thread.Sleep(100);
            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                // The clipboard may still be held by another process;
                // the failure is ignored and processing continues.
            }
        }

        return "";
    }
}
