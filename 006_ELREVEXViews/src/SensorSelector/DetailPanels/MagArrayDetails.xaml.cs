/*
 * Code-behind for a WPF user control whose constructor loads the XAML-defined content; the
 * wing-span preset selection and the wing-set and GPS option panel clicks are wired to handlers
 * here.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.SensorSelector.DetailPanels
{
  public partial class MagArrayDetails : UserControl
  {
    public MagArrayDetails()
    {
      InitializeComponent();
    }

    private void WingSpanPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void WingSetPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
    }

    private void GpsOptionPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
    }
  }
}
