/*
 * Shows an on/off state by making exactly one of two indicator elements visible, and highlights
 * the border in light green while the mouse is over the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
	/// <summary>
	/// Interaction logic for ToggleButton.xaml
	/// </summary>
	public partial class ToggleButton : UserControl
	{
		public ToggleButton()
		{
			// Required to initialize variables
			InitializeComponent();

			this.MouseEnter += new MouseEventHandler(this.buttonMagSwitch_MouseEnter);
			this.MouseLeave += new MouseEventHandler(this.buttonMagSwitch_MouseLeave);
		}

		public bool State
		{
			get
			{
				return this.pState;
			}

			set
			{
				this.pState = value;
				if( this.pState )
				{
					this.OnIndicator.Visibility = Visibility.Visible;
					this.OffIndicator.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.OnIndicator.Visibility = Visibility.Collapsed;
					this.OffIndicator.Visibility = Visibility.Visible;
				}
			}
		}

		private void buttonMagSwitch_MouseLeave( object sender, MouseEventArgs e )
		{
			// A default Color has zero alpha, so this brush leaves the border invisible after the
			// mouse leaves.
			this.theBorder.BorderBrush = new SolidColorBrush();
		}

		private void buttonMagSwitch_MouseEnter( object sender, MouseEventArgs e )
		{
			this.theBorder.BorderBrush = new SolidColorBrush( Colors.LightGreen );
		}

		/// <summary>
		/// Starts false, but the indicators keep their XAML visibility until State is first
		/// assigned.
		/// </summary>
		private bool pState;
	}
}
