namespace ELREVEX.Views.SplitPlot;

/// <summary>
/// The tooltip shown on the plot splitter
/// </summary>
public partial class SplitterToolTip : System.Windows.Controls.UserControl
{
  public SplitterToolTip()
  {
    InitializeComponent();
  }
}
