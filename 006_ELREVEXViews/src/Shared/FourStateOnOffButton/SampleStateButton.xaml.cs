/*
 * Single round indicator button that colours its back light and disc from one SamplingState and
 * runs a busy arrow while starting or stopping. State changes and Loaded both call
 * UpdateVisualState. Mouse handlers add hover and press feedback on top of that, and leaving the
 * button re-applies the state to undo the hover colour.
 */
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure.Device;

namespace ELREVEX.Views.Shared.FourStateOnOffButton
{
	public partial class SampleStateButton
	{
		/// <summary>
		/// Defaults to Off, unlike SampleControl's Unknown, so a button that is never set
		/// shows red.
		/// </summary>
		public static readonly DependencyProperty SamplingStateProperty = DependencyProperty.Register
		(
			"SamplingState",
			typeof(SamplingState),
			typeof(SampleStateButton),
			new PropertyMetadata( SamplingState.Off, OnSamplingStateChanged )
		);

		SamplingState _samplingState;

		public SampleStateButton()
		{
			InitializeComponent();
			OffBrush      = new SolidColorBrush( Colors.Red       );
			OnBrush       = new SolidColorBrush( Colors.LawnGreen );
			StartingBrush = new SolidColorBrush( Colors.Green     );
			StoppingBrush = new SolidColorBrush( Colors.DarkRed   );
			UnknownBrush  = new SolidColorBrush( Colors.LightGray );

			// Bindings in the control's XAML that have no explicit source resolve against the
			// control itself.
			DataContext   =  this;
			Loaded        += SampleStateButton_Loaded;
		}

		void SampleStateButton_Loaded
			(
				object         sender,
				RoutedEventArgs e
			)
		{
			// The change callback does not run while the value stays at the default Off, so Loaded
			// draws it.
			UpdateVisualState();
		}

		public SamplingState SamplingState
		{
			get
			{
			return ( SamplingState ) GetValue( SamplingStateProperty );
			}
			set
			{
				SetValue( SamplingStateProperty, value );
			}
		}

		static void OnSamplingStateChanged
		(
			DependencyObject                 d,
			DependencyPropertyChangedEventArgs e
		)
		{
			( ( SampleStateButton )d ).OnSamplingStateChanged( e );
		}

		protected
			void OnSamplingStateChanged
			(
				DependencyPropertyChangedEventArgs e
			)
		{
			UpdateVisualState();
		}

		/// <summary>
		/// Back light and disc share one brush in every state except Unknown, where the disc goes
		/// white and the busy arrow is also collapsed; only Starting and Stopping animate the
		/// arrow.
		/// </summary>
		void UpdateVisualState()
		{
			switch( SamplingState )
			{
			case SamplingState.Off:

				TheBackLight.Fill = OffBrush;
				TheDiscBg.Fill    = TheBackLight.Fill;
				TheBusyArrow.Stop();
				break;

			case SamplingState.Starting:

				TheBackLight.Fill = StartingBrush;
				TheDiscBg.Fill    = TheBackLight.Fill;
				TheBusyArrow.Start();
				break;

			case SamplingState.On:

				TheBackLight.Fill = OnBrush;
				TheDiscBg.Fill    = TheBackLight.Fill;
				TheBusyArrow.Stop();

				break;

			case SamplingState.Stopping:

				TheBackLight.Fill = StoppingBrush;
				TheDiscBg.Fill    = TheBackLight.Fill;
				TheBusyArrow.Start();
				break;

			case SamplingState.Unknown:

				TheBackLight.Fill = UnknownBrush;
				TheDiscBg.Fill    = Brushes.White;
				TheBusyArrow.Visibility = Visibility.Collapsed;
				TheBusyArrow.Stop();
				break;

			}
		}

		void Grid_MouseEnter
			(
				object              sender,
				MouseEventArgs e
			)
		{
			// The hover colour overrides the state colour until the mouse leaves.
			TheDiscBg.Fill = Brushes.Cyan;
		}

		void Grid_MouseLeave
			(
				object              sender,
				MouseEventArgs e
			)
		{
			TheBackLight.Stroke = Brushes.Transparent;
			UpdateVisualState();
		}

		void Grid_MouseDown
			(
				object                sender,
				MouseButtonEventArgs e
			)
		{
			// A black outline shows while the button is pressed; releasing or leaving removes it.
			TheBackLight.Stroke = Brushes.Black;
		}

		void Grid_MouseUp
			(
				object                sender,
				MouseButtonEventArgs e
			)
		{
			TheBackLight.Stroke = Brushes.Transparent;
		}


		/// <summary>
		/// Defaults are set in the constructor; a brush changed later takes effect at the next
		/// UpdateVisualState call.
		/// </summary>
		public Brush OffBrush
		{
			get; 

		set;}
		public Brush OnBrush
		{
			get; 

		set;}
		public Brush StartingBrush
		{
			get; 

		set;}
		public Brush StoppingBrush
		{
			get; 

		set;}
		public Brush UnknownBrush
		{
			get; 

		set;}
	}
}
