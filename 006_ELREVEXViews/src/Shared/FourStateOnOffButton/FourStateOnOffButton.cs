using System.Windows.Controls;


namespace ELREVEX.Views.Shared.FourStateOnOffButton
{
	public partial class SampleControl    : UserControl
	{}

	public partial class SampleStateButton : UserControl
	{}
}
