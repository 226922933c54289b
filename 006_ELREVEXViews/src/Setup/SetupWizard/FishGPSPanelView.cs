using System.Windows.Controls;
using System.Windows.Data;

namespace ELREVEX.Views.Setup.SetupWizard;

/// <summary>
/// The tow body's GPS fix (time, position, quality, satellites, speed and track), read from the
/// FishGPS of whatever model is its DataContext (the setup wizard's or the GPS window's).
/// </summary>
public class FishGPSPanelView : UserControl
{
    public FishGPSPanelView()
    {
        var panel = new StackPanel();
        foreach (var (label, path) in new[]
                 {
                     ("Time", "FishGPS.ReadingTime"), ("Latitude", "FishGPS.Latitude"), ("Longitude", "FishGPS.Longitude"),
                     ("Fix", "FishGPS.FixQuality"), ("Satellites", "FishGPS.SatelliteCount"), ("Speed", "FishGPS.Speed"),
                     ("Track", "FishGPS.Track")
                 })
        {
            var row = new DockPanel();
            row.Children.Add(new TextBlock { Text = label + ": ", MinWidth = 70 });
            var value = new TextBlock();
            value.SetBinding(TextBlock.TextProperty, new Binding(path));
            row.Children.Add(value);
            panel.Children.Add(row);
        }
        Content = panel;
    }
}
