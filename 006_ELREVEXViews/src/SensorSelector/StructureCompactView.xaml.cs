/*
 * Code-behind for a XAML-defined view; construction builds the markup's element tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.SensorSelector
{
  public partial class StructureCompactView
  {
    public StructureCompactView()
    {
      InitializeComponent();
    }
  }
}
