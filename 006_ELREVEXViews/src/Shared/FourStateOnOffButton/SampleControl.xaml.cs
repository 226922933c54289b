/*
 * Composite start/stop/record control that mirrors a bindable SamplingState and IsLogging onto
 * three child SampleStateButtons and a record icon. Changes to either dependency property, and the
 * Loaded event, all lead into UpdateVisualState or ShowRecState, which set the children's states
 * and fills. Mouse-up handlers on the buttons adjust IsLogging and then invoke the externally
 * supplied StartSamplingCommand or StopSamplingCommand. The actual state change therefore comes
 * back in only through the SamplingState property.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure.Device;

namespace ELREVEX.Views.Shared.FourStateOnOffButton
{
	public partial class SampleControl
	{
		/// <summary>
		/// Two-way by default, so toggling record inside the control writes back to the bound
		/// source; each change redraws only the record indicator, not the start and stop buttons.
		/// </summary>
		public static readonly DependencyProperty IsLoggingProperty = DependencyProperty.Register
		(
			"IsLogging",
			typeof
			(
				bool
			),
			typeof
			(
				SampleControl
			),
			new FrameworkPropertyMetadata
			(
				false,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnIsLoggingChanged
			)
		);

		/// <summary>
		/// Starts as Unknown, which after Loaded puts all three child buttons in their Unknown
		/// look.
		/// </summary>
		public static readonly DependencyProperty SamplingStateProperty = DependencyProperty.Register
		(
			"SamplingState",
			typeof
			(
				SamplingState
			),
			typeof
			(
				SampleControl
			),
			new FrameworkPropertyMetadata
			(
				SamplingState.Unknown,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnSamplingStateChanged
			)
		);

		public SampleControl()
		{
			InitializeComponent();
			OffBrush      = new SolidColorBrush( Colors.Red );
			OnBrush       = new SolidColorBrush( Colors.LawnGreen );
			StartingBrush = new SolidColorBrush( Colors.DarkGreen );
			StoppingBrush = new SolidColorBrush( Colors.DarkRed );
			UnknownBrush  = new SolidColorBrush( Colors.DimGray );
			System.Windows.Controls.ToolTipService.SetInitialShowDelay( StopButton,  250 );
			System.Windows.Controls.ToolTipService.SetInitialShowDelay( RecButton,   250 );
			System.Windows.Controls.ToolTipService.SetInitialShowDelay( StartButton, 250 );
			// The change callbacks fire only when a value changes, so Loaded is what applies the
			// initial state, including the default Unknown.
			Loaded        +=  SampleControl_Loaded;
		}

		/// <summary>
		/// Both commands are executed without a null check, so they must be assigned before any
		/// button is clicked; Stop receives null and Start receives the current IsLogging.
		/// </summary>
		public ICommand StopSamplingCommand
		{
			get; set;
		}
		public ICommand StartSamplingCommand
		{
			get; set;
		}

		public bool IsLogging
		{
			get
			{
			return ( bool )GetValue( IsLoggingProperty );
			}
			set
			{
			SetValue( IsLoggingProperty, value );
			}
		}

		static void OnIsLoggingChanged
		(
			DependencyObject                 d,
			DependencyPropertyChangedEventArgs e
		)
		{
			( ( SampleControl )d ).OnIsLoggingChanged( e );
		}

		protected virtual
			void OnIsLoggingChanged
			(
				DependencyPropertyChangedEventArgs e
			)
		{
			ShowRecState( ( bool? )e.NewValue );
		}

		void SampleControl_Loaded
			(
				object         sender,
				RoutedEventArgs e
			)
		{
			UpdateVisualState( SamplingState );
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
			( ( SampleControl )d ).OnSamplingStateChanged( e );
		}

		void OnSamplingStateChanged
		(
			DependencyPropertyChangedEventArgs e
		)
		{
			UpdateVisualState( ( SamplingState )e.NewValue );
		}


		/// <summary>
		/// Starting and On leave the record button to ShowRecState, so it follows IsLogging, while
		/// Off, Stopping and Unknown always clear it. Example: Starting with IsLogging true gives
		/// Stop Unknown, Start Starting and Rec On.
		/// </summary>
		void UpdateVisualState
			(
				SamplingState sampleState
			)
		{
			switch( sampleState )
			{
			case SamplingState.Off:
				StopButton.SamplingState  = SamplingState.Off;
				StartButton.SamplingState = SamplingState.Unknown;
				RecButton.SamplingState   = SamplingState.Unknown;
				ShowRecOff();

				break;

			case SamplingState.Starting:
				StopButton.SamplingState  = SamplingState.Unknown;
				StartButton.SamplingState = SamplingState.Starting;
				ShowRecState( IsLogging );
				break;

			case SamplingState.On:
				StopButton.SamplingState  = SamplingState.Unknown;
				StartButton.SamplingState = SamplingState.On;
				ShowRecState( IsLogging );

				break;

			case SamplingState.Stopping:
				StopButton.SamplingState  = SamplingState.Stopping;
				StartButton.SamplingState = SamplingState.Unknown;
				ShowRecOff();

				break;

			case SamplingState.Unknown:
				StopButton.SamplingState  = SamplingState.Unknown;
				StartButton.SamplingState = SamplingState.Unknown;
				ShowRecOff();

				break;
			}
		}

		void StartSampling()
		{
			StartSamplingCommand.Execute( IsLogging );
		}

		void StopSampling()
		{
			StopSamplingCommand.Execute( null );
		}

		void ShowRecState
			(
				bool? isLogging
			)
		{
			// A null value, as well as false, shows recording off.
			if( isLogging == true )
			{
				ShowRecOn();
			}
			else
			{
				ShowRecOff();
			}
		}

		void ShowRecOn()
		{
			RecButton.SamplingState = SamplingState.On;
			RecIcon.Fill            = OffBrush;
			Yoke.Fill               = OnBrush;
			RecButton.SamplingState = SamplingState.On;
		}

		void ShowRecOff()
		{
			RecButton.SamplingState = SamplingState.Unknown;
			Yoke.Fill    = Brushes.Transparent;
			RecIcon.Fill = Brushes.Black;
		}

		/// <summary>
		/// Clearing IsLogging first means the start command receives false, and a lit record
		/// indicator is turned off through OnIsLoggingChanged.
		/// </summary>
		void StartButton_OnMouseLeftButtonUp
			(
				object           sender,
				MouseButtonEventArgs e
			)
		{
			IsLogging = false;
			StartSampling();
		}

		void StopButton_OnMouseLeftButtonUp
			(
				object           sender,
				MouseButtonEventArgs e
			)
		{
			IsLogging = false;
			StopSampling();
		}

		/// <summary>
		/// Toggles recording: when on, it only clears the flag without stopping sampling; when off,
		/// it sets the flag and then starts sampling, so the command receives true.
		/// </summary>
		void RecButton_OnMouseLeftButtonUp
			(
				object           sender,
				MouseButtonEventArgs e
			)
		{
			if( IsLogging )
			{
				IsLogging = false;
			}
			else
			{
				IsLogging = true;
				StartSampling();
			}
		}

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
