/*
 * Lets the user view and enter one location either as UTM or as latitude/longitude in a chosen
 * angle style, using a LocationVm taken from the DataContext. The format combo box and the context
 * menu set the view model's location and angle formats, then switch which of the two entry panels
 * is visible. The chosen format's short name is saved in user settings and restored on Loaded.
 * Copy sends the view model's point to the clipboard. Paste tries the two UTM text patterns first,
 * falls back to tab-separated angle fields, and shows a message box when neither parses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Views.Utilities;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ELREVEX.Views.Location;

public partial class LocationEditor
{
    #region dependency properties

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(nameof(Orientation), typeof(System.Windows.Controls.Orientation), typeof(LocationEditor),
            new PropertyMetadata(System.Windows.Controls.Orientation.Horizontal, OnOrientationChanged));

    /// <summary>
    /// Defaults to UTM; the instance handler saves each change to user settings.
    /// </summary>
    public static readonly DependencyProperty SelectedFormatProperty =
        DependencyProperty.Register(nameof(SelectedFormat), typeof(NamedFormat), typeof(LocationEditor),
            new PropertyMetadata(LocationFormat.Utm, OnSelectedFormatChanged));

    #endregion

    #region properties

    public LocationVm ViewModel
    {
        // Falls back to a private view model when the DataContext is not a LocationVm, so handlers
        // and the parse methods can write to ViewModel without a null check; in that case the
        // values go to the fallback instance.
        get => DataContext as LocationVm ?? _defaultVm;
        set => DataContext = value;
    }

    private LocationVm _defaultVm = new();

    /// <summary>
    /// Items for FormatCB, shown by ShortName: three angle styles plus UTM.
    /// FormatCB_OnSelectionChanged casts every item other than UTM to DMSEntry.AngleFormat, so
    /// every other entry here must be of that type.
    /// </summary>
    public List<NamedFormat> Formats { get; set; } = new()
    {
        DMSEntry.AngleFormat.Deg,
        DMSEntry.AngleFormat.Dms,
        DMSEntry.AngleFormat.Ddm,
        LocationFormat.Utm
    };

    #endregion
    /// <summary>
    /// Matches a zone, an optional hemisphere letter, and whitespace-separated easting and
    /// northing, anchored to the whole string; IgnorePatternWhitespace drops the spaces and line
    /// breaks of the raw literal. Example: "33N 500000 4649776" gives zone 33, hemisphere N,
    /// easting 500000 and northing 4649776.
    /// </summary>
    public static Regex StandardUtmRegex = new(
        """
        ^\s*(?<zone>\d{1,2})\s*
                                                    (?<hemisphere>[NnSs])?\s+
                                                    (?<easting>\d+(?:\.\d+)?)\s+
                                                    (?<northing>\d+(?:\.\d+)?)\s*$
        """, RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);

    /// <summary>
    /// Fallback pattern with a literal UTM prefix, an optionally signed zone and a comma between
    /// easting and northing. It is not anchored, so it can match inside longer text. Example: "UTM
    /// 33N 500000, 4649776" gives the same groups as the standard form.
    /// </summary>
    public static Regex BOBUtmRegex = new(
        """
        
                                           \s*UTM\s*(?<zone>[+-]?\d{1,2})
                                           (?<hemisphere>[NnSs])?\s*
                                           (?<easting>\d+(?:\.\d+)?)\,\s*
                                           (?<northing>\d+(?:\.\d+)?)\s*
                                         """, RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);


    #region construction and initialization

    public LocationEditor()
    {
        InitializeComponent();

        Loaded += LocationEditor_Loaded;
    }

    private void LocationEditor_Loaded(object sender, RoutedEventArgs e)
    {
        // Sets panel visibility from the current view model first, then fills FormatCB and looks
        // up the saved format by ShortName; an unknown or empty saved name leaves the
        // SelectedFormat default in place.
        UpdateLocationFormatAppearance();

        FormatCB.ItemsSource = Formats;
        FormatCB.DisplayMemberPath = "ShortName";

        var format = UserSettings.Default.LocationFormat;

        var f = Formats.FirstOrDefault(f =>
            f.ShortName == format);
            
        if (f != null)
        {
            // The property callback fires only when the value differs, and it writes the same
            // ShortName back to user settings.
            SelectedFormat = f;
        }
    }

    #endregion

    #region dependency property handlers

    //Orientation: Horizontal(controls side by side) and Vertical(stacked)
    public System.Windows.Controls.Orientation Orientation
    {
        get => (System.Windows.Controls.Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as LocationEditor)?.OnOrientationChanged(e);
    }


    private void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public NamedFormat SelectedFormat
    {
        get => (NamedFormat)GetValue(SelectedFormatProperty);
        set => SetValue(SelectedFormatProperty, value);
    }

    private static void OnSelectedFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as LocationEditor)?.OnSelectedFormatChanged(e);
    }


    private void OnSelectedFormatChanged(DependencyPropertyChangedEventArgs e)
    {
        // Saves each newly selected format's ShortName so that Loaded can restore it next time.
        UserSettings.Default.LocationFormat = ((NamedFormat)e.NewValue).ShortName;
    }

    private void MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // The menu item's Tag holds an index into LocationFormat.Formats: "0" selects LatLon and
        // "1" selects UTM; a missing or non-numeric tag does nothing.
        if (int.TryParse((string)(sender as System.Windows.Controls.MenuItem)?.Tag, out int formatIndex))
        {
            ViewModel.LocationFormat = LocationFormat.Formats[formatIndex];
            UpdateLocationFormatAppearance();
        }
    }

    private void FormatCB_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (FormatCB.SelectedItem == LocationFormat.Utm)
        {
            ViewModel.LocationFormat = LocationFormat.Utm;
        }
        else
        {
            // Switching away from UTM makes the view model recompute latitude and longitude from
            // the UTM fields; the selected item is then applied as the angle style of both angle
            // models.
            ViewModel.LocationFormat = LocationFormat.LatLon;

            ViewModel.AngleFormat = (DMSEntry.AngleFormat)FormatCB.SelectedItem;
        }

        UpdateLocationFormatAppearance();
    }

    private void UpdateLocationFormatAppearance()
    {
        // Exactly one entry panel is visible: the UTM panel for the UTM format, the
        // latitude/longitude panel for anything else.
        if (ViewModel?.LocationFormat == LocationFormat.Utm)
        {
            UtmEntry.Visibility = Visibility.Visible;
            LatLonEntry.Visibility = Visibility.Collapsed;
        }
        else
        {
            UtmEntry.Visibility = Visibility.Collapsed;
            LatLonEntry.Visibility = Visibility.Visible;
        }
    }

    #endregion

    private void CopyMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // The copied point is built from latitude and longitude, not from the UTM fields.
        ClipboardHelper.CopyLocationToClipboard(ViewModel.ToGeoPoint());
    }

    private void PasteMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        TryPasteLocation();
    }

    /// <summary>
    /// Tries the standard pattern, then the UTM-prefixed one. Returns null when neither matches,
    /// when the zone is out of range, or on any exception. A hemisphere letter selects the
    /// hemisphere-aware GeoPoint constructor; without one the zone-only constructor is used.
    /// Example: "33S 500000 4649776" gives zone 33 with the northern flag false.
    /// </summary>
    public static GeoPoint? TryParseUtmToGeoPoint(string utmText)
    {
        try
        {
            // Use regex to match UTM pattern
            var match = StandardUtmRegex.Match(utmText);

            if (!match.Success)
            {
                match = BOBUtmRegex.Match(utmText);
            }

            if (match.Success)
            {
                // Extract matched values
                double.TryParse(match.Groups["easting"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var easting);
                double.TryParse(match.Groups["northing"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var northing);
                int.TryParse(match.Groups["zone"].Value, out var zone);
                // Rejects zones outside 1 to 60, including 0 and a negative zone from a signed
                // input such as "UTM-33".
                if (zone is > 60 or < 1)
                {
                    return null;
                }

                // Optional: Handle "N" or "S" for hemisphere
                var hemisphereText = match.Groups["hemisphere"].Value.ToUpper().Trim();
                // Upper-casing lets a lowercase n or s match; "N" sets the northern flag and "S"
                // clears it.
                if (hemisphereText.Length == 1 && hemisphereText.IsIn("SN"))
                {
                    return new GeoPoint(zone, hemisphereText == "N", easting, northing);
                }

                return new GeoPoint(zone, easting, northing);
            }
        }
        catch
        {
            // Handle parsing errors
        }

        return null;
    }

    /// <summary>
    /// On success, the latitude and longitude setters also recompute the view model's UTM fields;
    /// on failure it returns false and changes nothing.
    /// </summary>
    private bool TryParseUtm(string utmText)
    {
        var geoPoint = TryParseUtmToGeoPoint(utmText);
        if (geoPoint == null)
        {
            return false;
        }

        // Assign values to the UI
        ViewModel.Latitude = geoPoint.Latitude;
        ViewModel.Longitude = geoPoint.Longitude;
        return true;
    }

    /// <summary>
    /// Splits on tabs, gives the first half of the fields to latitude and the rest to longitude,
    /// and rejoins each half with spaces for ParseAngle. Example: the fields 47, 30, 0, 8, 15, 0
    /// give "47 30 0" and "8 15 0"; with five fields the split is 2 and 3. Fewer than two fields,
    /// or a NaN result, throws before anything is assigned.
    /// </summary>
    private void TryParseLatLon(string text)
    {
        var values = text.Split('\t');

        if (values.Length < 2)
        {
            throw new Exception("Not enough coordinates to define a location.");
        }

        var mid = values.Length / 2;
        var latString = values[..mid];
        var lonString = values[mid..];

        var latitude = string.Join(' ', latString).ParseAngle();
        var longitude = string.Join(' ', lonString).ParseAngle();

        if (double.IsNaN(latitude) || double.IsNaN(longitude))
        {
            throw new Exception("Coordinates parsed to NaN.");
        }

        // Assign values to the UI
        ViewModel.Latitude = latitude;
        ViewModel.Longitude = longitude;
    }

    private void CopyButton_OnClick(object sender, RoutedEventArgs e)
    {
        ClipboardHelper.CopyLocationToClipboard(ViewModel.ToGeoPoint());
    }

    private void PasteButton_OnClick(object sender, RoutedEventArgs e)
    {
        TryPasteLocation();
    }

    /// <summary>
    /// Does nothing without clipboard text. TryParseUtm reports failure by returning false, so
    /// exceptions come only from the latitude/longitude fallback. Any exception shows the raw text
    /// in a message box.
    /// </summary>
    private void TryPasteLocation()
    {
        if (!System.Windows.Clipboard.ContainsText())
        {
            return;
        }

        var text = System.Windows.Clipboard.GetText();

        try
        {
            if (TryParseUtm(text))
            {
                return;
            }

            TryParseLatLon(text);
        }
        catch
        {
            MessageBox.Show("Cannot parse \"" + text + "\"");
        }
    }

}
