using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
	/// <summary>
	/// Interaction logic for TimeSpanIndicatorSmall.xaml
	/// </summary>
	public partial class TimeSpanIndicatorSmall : UserControl
	{
		/// <summary>
		/// Registers the Loaded handler, which is empty, so display state comes only from the
		/// property change callbacks.
		/// </summary>
		public TimeSpanIndicatorSmall()
		{
			// Required to initialize variables
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(TimeSpanIndicatorSmall_Loaded);
		}

		private void TimeSpanIndicatorSmall_Loaded( object sender, RoutedEventArgs e )
		{
		}

		#region Dependency Property Management
		/// <summary>
		/// Is the Is Connected help tip visible
		/// </summary>
		public bool IsConnected
		{
			get { return ( bool )GetValue( IsConnectedProperty ); }
			set { SetValue( IsConnectedProperty, value ); }
		}

		/// <summary>
		/// The backing store for the IsConnected dependency property
		/// </summary>
		public static readonly DependencyProperty IsConnectedProperty =
				DependencyProperty.Register("IsConnected", typeof(bool), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata(false,
						new PropertyChangedCallback(OnIsConnectedChanged)));

		/// <summary>
		/// Handles a change to the IsConnected dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its IsConnected.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnIsConnectedChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			TimeSpanIndicatorSmall theTimeSpanIndicatorSmall = (TimeSpanIndicatorSmall)d;
			bool oldIsConnected = (bool)e.OldValue;
			bool newIsConnected = theTimeSpanIndicatorSmall.IsConnected;
			theTimeSpanIndicatorSmall.OnIsConnectedChanged(oldIsConnected, newIsConnected );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsConnected
		/// property.
		/// </summary>
		/// <param name="oldIsConnected">
		/// The old value of the IsConnected property.
		/// </param>
		/// <param name="newIsConnected">
		/// The new value of the IsConnected property.
		/// </param>
		protected virtual void OnIsConnectedChanged( bool oldIsConnected, bool newIsConnected )
		{
			// A change of connection state recolours the current value without waiting for a new
			// one.
			UpdateDisplay( this.IndicatedValue );
		}

		/// <summary>
		/// The prefix text to show ahead of the indicated value
		/// </summary>
		public string Prefix
		{
			get { return ( string )GetValue( PrefixProperty ); }
			set { SetValue( PrefixProperty, value ); }
		}

		/// <summary>
		/// The backing store for the Prefix dependency property
		/// </summary>
		public static readonly DependencyProperty PrefixProperty =
				DependencyProperty.Register("Prefix", typeof(string), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata("",
						new PropertyChangedCallback(OnPrefixChanged)));

		/// <summary>
		/// Handles a change to the Prefix dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its Prefix.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnPrefixChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			TimeSpanIndicatorSmall theTimeSpanIndicatorSmall = (TimeSpanIndicatorSmall)d;
			string oldPrefix = (string)e.OldValue;
			string newPrefix = theTimeSpanIndicatorSmall.Prefix;
			theTimeSpanIndicatorSmall.OnPrefixChanged(oldPrefix, newPrefix );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the Prefix
		/// property.
		/// </summary>
		/// <param name="oldPrefix">
		/// The old value of the Prefix property.
		/// </param>
		/// <param name="newPrefix">
		/// The new value of the Prefix property.
		/// </param>
		protected virtual void OnPrefixChanged( string oldPrefix, string newPrefix )
		{
		}

		/// <summary>
		/// TimeSpan before which the value is considered good
		/// </summary>
		public TimeSpan GoodThreshold
		{
			get { return ( TimeSpan )GetValue( GoodThresholdProperty ); }
			set { SetValue( GoodThresholdProperty, value ); }
		}

		/// <summary>
		/// The backing store for the GoodThreshold dependency property
		/// </summary>
		public static readonly DependencyProperty GoodThresholdProperty =
				DependencyProperty.Register("GoodThreshold", typeof(TimeSpan), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.3),
						new PropertyChangedCallback(OnGoodThresholdChanged)));

		/// <summary>
		/// Handles a change to the GoodThreshold dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its GoodThreshold.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnGoodThresholdChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			TimeSpanIndicatorSmall theTimeSpanIndicatorSmall = (TimeSpanIndicatorSmall)d;
			TimeSpan oldGoodThreshold = (TimeSpan)e.OldValue;
			TimeSpan newGoodThreshold = theTimeSpanIndicatorSmall.GoodThreshold;
			theTimeSpanIndicatorSmall.OnGoodThresholdChanged(oldGoodThreshold, newGoodThreshold );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the GoodThreshold
		/// property.
		/// </summary>
		/// <param name="oldGoodThreshold">
		/// The old value of the GoodThreshold property.
		/// </param>
		/// <param name="newGoodThreshold">
		/// The new value of the GoodThreshold property.
		/// </param>
		protected virtual void OnGoodThresholdChanged( TimeSpan oldGoodThreshold,
				TimeSpan newGoodThreshold )
		{
			// A threshold change re-evaluates the value already shown, so the colour follows the
			// new limits at once.
			UpdateDisplay( this.IndicatedValue );
		}

		/// <summary>
		/// TimeSpan after which the value is considered bad
		/// </summary>
		public TimeSpan BadThreshold
		{
			get { return ( TimeSpan )GetValue( BadThresholdProperty ); }
			set { SetValue( BadThresholdProperty, value ); }
		}

		/// <summary>
		/// The backing store for the BadThreshold dependency property
		/// </summary>
		public static readonly DependencyProperty BadThresholdProperty =
				DependencyProperty.Register("BadThreshold", typeof(TimeSpan), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.8),
						new PropertyChangedCallback(OnBadThresholdChanged)));

		/// <summary>
		/// Handles a change to the BadThreshold dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its BadThreshold.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnBadThresholdChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			TimeSpanIndicatorSmall theTimeSpanIndicatorSmall = (TimeSpanIndicatorSmall)d;
			TimeSpan oldBadThreshold = (TimeSpan)e.OldValue;
			TimeSpan newBadThreshold = theTimeSpanIndicatorSmall.BadThreshold;
			theTimeSpanIndicatorSmall.OnBadThresholdChanged(oldBadThreshold, newBadThreshold );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the BadThreshold
		/// property.
		/// </summary>
		/// <param name="oldBadThreshold">
		/// The old value of the BadThreshold property.
		/// </param>
		/// <param name="newBadThreshold">
		/// The new value of the BadThreshold property.
		/// </param>
		protected virtual void OnBadThresholdChanged( TimeSpan oldBadThreshold,
				TimeSpan newBadThreshold )
		{
			// Same as for GoodThreshold: the current value is reclassified against the new limit.
			UpdateDisplay( this.IndicatedValue );
		}

		/// <summary>
		/// Value indicated by the lamp
		/// </summary>
		public TimeSpan IndicatedValue
		{
			get { return ( TimeSpan )GetValue( IndicatedValueProperty ); }
			set { SetValue( IndicatedValueProperty, value ); }
		}

		/// <summary>
		/// The backing store for the IndicatedValue dependency property
		/// </summary>
		public static readonly DependencyProperty IndicatedValueProperty =
				DependencyProperty.Register("IndicatedValue", typeof(TimeSpan), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata(TimeSpan.Zero,
						new PropertyChangedCallback(OnIndicatedValueChanged)));

		/// <summary>
		/// Handles a change to the IndicatedValue dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its IndicatedValue.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnIndicatedValueChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			((TimeSpanIndicatorSmall)d).OnIndicatedValueChanged(e );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IndicatedValue
		/// property.
		/// </summary>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		protected virtual void OnIndicatedValueChanged( DependencyPropertyChangedEventArgs e )
		{
			// Takes the new value from the event args, which hold the value just set.
			UpdateDisplay( ( TimeSpan )e.NewValue );
		}

		/// <summary>
		/// Sets the text, then picks a colour. Disconnection is checked before anything else, and
		/// bad before good, so with IsConnected false the value still shows but in
		/// DisconnectedBrush. With the defaults of 0.3s and 0.8s: 0.2s is good, 0.5s is medium, and
		/// 1.0s or -1.0s is bad.
		/// </summary>
		private void UpdateDisplay( TimeSpan newValue )
		{
			// Clears any background on the value text each time, so only the foreground carries
			// the state.
			this.ValueTextBlock.Background = Brushes.Transparent;
			this.Text = this.TimeSpanToString(newValue);

			if( !this.IsConnected )
			{
				this.Foreground = this.DisconnectedBrush;
			}
			else if( this.IsBad(newValue, this.GoodThreshold, this.BadThreshold) )
			{
				this.Foreground = this.BadBrush;
			}
			else
			if( this.IsGood(newValue, this.GoodThreshold, this.BadThreshold) )
			{
				this.Foreground = this.GoodBrush;
			}
			else
			{
				this.Foreground = this.MediumBrush;
			}
		}

		/// <summary>
		/// Values within one minute either way show signed seconds to one decimal, for example
		/// 12.34s gives "+12.3s" and exactly 60s gives "+60.0s". Longer values use ToShortString
		/// with "+" put in front only when they are not negative.
		/// </summary>
		private string TimeSpanToString( TimeSpan theTimeSpan )
		{
			string theString = "";
			if( theTimeSpan.Duration() > TimeSpan.FromMinutes( 1 ) )
			{
				if( theTimeSpan >= TimeSpan.Zero )
				{
					theString = "+";
				}
				theString = theString + theTimeSpan.ToShortString();
			}
			else
			{
				// Zero gets "+", so 0 shows as "+0.0s".
				theString = ( theTimeSpan < TimeSpan.Zero ) ? "-" : "+";
				theString = theString + theTimeSpan.Duration().TotalSeconds.ToString( "#,##0.0" ) + "s";
			}

			return theString;
		}

		/// <summary>
		/// True only when the value is neither good nor bad; this also holds when both thresholds
		/// are equal.
		/// </summary>
		private bool IsBetween( TimeSpan value, TimeSpan goodThreshold,
				TimeSpan badThreshold )
		{
			value = value.Duration();
			if( this.IsGood(value, goodThreshold, badThreshold) )
			{
				return false;
			}

			if( this.IsBad(value, goodThreshold, badThreshold) )
			{
				// This point is not between them
				return false;
			}

			return true;
		}

		/// <summary>
		/// The threshold order sets the direction. When good is below bad, values under
		/// GoodThreshold count as good; when good is above bad, values over it do. The comparison
		/// uses the absolute value and the GoodThreshold property; equal thresholds are never good.
		/// </summary>
		private bool IsGood( TimeSpan value, TimeSpan goodThreshold,
				TimeSpan badThreshold )
		{
			value = value.Duration();
			bool reversed = goodThreshold < badThreshold;
			return ( ( goodThreshold > badThreshold ) && ( value > this.GoodThreshold ) )
				|| ( ( reversed ) && ( value < this.GoodThreshold ) );
		}

		/// <summary>
		/// Mirrors IsGood: values past BadThreshold on the far side from GoodThreshold are bad,
		/// compared by absolute value. Equal thresholds are never bad.
		/// </summary>
		private bool IsBad( TimeSpan value, TimeSpan goodThreshold,
				TimeSpan badThreshold )
		{
			value = value.Duration();
			bool reversed = goodThreshold > badThreshold;
			return ( ( badThreshold > goodThreshold ) && ( value > this.BadThreshold ) )
				|| ( ( reversed ) && ( value < this.BadThreshold ) );
		}

		/// <summary>
		/// The brush to show when the value is good
		/// </summary>
		public Brush GoodBrush
		{
			// Plain CLR properties: changing a brush does not repaint until the next
			// UpdateDisplay.
			get;
			set;
		} = Brushes.Green;

		/// <summary>
		/// The brush to show when the value is bad
		/// </summary>
		public Brush BadBrush
		{
			get;
			set;
		} = Brushes.Red;

		/// <summary>
		/// The brush to show when the value is medium
		/// </summary>
		public Brush MediumBrush
		{
			get;
			set;
		} = Brushes.Black;

		/// <summary>
		/// The brush to show when the indicator is disconnected
		/// </summary>
		public Brush DisconnectedBrush
		{
			get;
			set;
		} = Brushes.DarkGray;

		/// <summary>
		/// Text displayed
		/// </summary>
		public string Text
		{
			get { return ( string )GetValue( TextProperty ); }
			set { SetValue( TextProperty, value ); }
		}

		/// <summary>
		/// The backing store for the Text dependency property
		/// </summary>
		public static readonly DependencyProperty TextProperty =
				DependencyProperty.Register("Text", typeof(string), typeof(TimeSpanIndicatorSmall),
					new FrameworkPropertyMetadata(" - ", new PropertyChangedCallback(OnTextChanged)));

		/// <summary>
		/// Handles a change to the Text dependency property
		/// of a(n) TimeSpanIndicatorSmall.
		/// </summary>
		/// <param name="d">
		/// TimeSpanIndicatorSmall that changed its Text.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnTextChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			((TimeSpanIndicatorSmall)d).OnTextChanged(e );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the Text
		/// property.
		/// </summary>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		protected virtual void OnTextChanged( DependencyPropertyChangedEventArgs e )
		{
		}

		#endregion
	}
}
