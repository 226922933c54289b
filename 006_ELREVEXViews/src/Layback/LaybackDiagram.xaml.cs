using System.Windows.Controls;

namespace ELREVEX.Views.Layback
{
	/// <summary>
	/// Interaction logic for LaybackDiagram.xaml
	/// </summary>
	public partial class LaybackDiagram : UserControl
	{
		/// <summary>
		/// Has no logic of its own beyond loading its XAML.
		/// </summary>
		public LaybackDiagram()
		{
			InitializeComponent();
		}
	}
}
