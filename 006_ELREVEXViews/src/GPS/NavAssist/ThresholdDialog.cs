/*
 * A modal dialog that collects two numbers as text and exposes them as doubles: the getters parse
 * the boxes afresh on each read, and the setters write them back in the same culture. OK checks
 * both values through those getters before closing, while Cancel or Escape closes it with
 * DialogResult false. A caller sets DialogTitle's text and both values, calls ShowDialog, and
 * reads the values after a true result.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.NavAssist;

/// <summary>
/// Asks for the good and bad thresholds of a vertical zone (depth or altitude, in metres). OK
/// closes it with DialogResult true only when both values are numbers.
/// </summary>
public class ThresholdDialog : Window
{
    private readonly TextBox _goodBox = new() { MinWidth = 80 };
    private readonly TextBox _badBox = new() { MinWidth = 80 };

    public ThresholdDialog()
    {
        Title = "Thresholds";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;

        // IsDefault makes Enter act as OK, so Enter also goes through the number check.
        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 70, Margin = new Thickness(4) };
        ok.Click += OkButton_Click;
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 70, Margin = new Thickness(4) };

        Content = new StackPanel
        {
            Margin = new Thickness(8),
            Children =
            {
                DialogTitle,
                new TextBlock { Text = "Good (m)" }, _goodBox,
                new TextBlock { Text = "Bad (m)" }, _badBox,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
            }
        };
    }

    public TextBlock DialogTitle { get; } = new() { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) };

    public double GoodThresholdValue
    {
        // Empty or non-numeric text gives NaN, which is how OK spots it; with the current culture,
        // "1,5" reads as 1.5 where the comma is the decimal separator.
        get => double.TryParse(_goodBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? v : double.NaN;
        set => _goodBox.Text = value.ToString(CultureInfo.CurrentCulture);
    }

    public double BadThresholdValue
    {
        get => double.TryParse(_badBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? v : double.NaN;
        set => _badBox.Text = value.ToString(CultureInfo.CurrentCulture);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (double.IsNaN(GoodThresholdValue) || double.IsNaN(BadThresholdValue))
        {
            MessageBox.Show(this, "Please enter numbers for both thresholds.", "Validation Error");
            return;
        }

        // Setting DialogResult closes a window opened with ShowDialog and returns this value to
        // the caller.
        DialogResult = true;
    }
}
