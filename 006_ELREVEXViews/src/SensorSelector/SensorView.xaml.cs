/*
 * Code-behind for a WPF user control whose constructor just loads its markup.
 */
using ELREVEX.Infrastructure;
using System.Windows.Controls;

namespace ELREVEX.Views.SensorSelector
{
  public partial class SensorView : UserControl
  {
    public SensorView()
    {
      InitializeComponent();
    }
  }
}
