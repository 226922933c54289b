using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ELREVEX.Views.Shared
{
	/// <summary>
	/// Interaction logic for TriColorIndicator.xaml
	/// </summary>
	public partial class TriColorIndicator : UserControl
	{
		public TriColorIndicator()
		{
			this.InitializeComponent();

			// Runs before the colours are set, so the first UpdateDisplay uses the state text
			// path. The state texts are still null at that point, and IsTextVisible defaults to
			// false, so the text stays empty.
			this.IsValueVisible = false;
			// Starts with the palette for the current enabled state; IsEnabledChanged switches it later.
			this.SetColorsForEnabledState(this.IsEnabled);
			this.GoodText = "GOOD";
			this.MediumText = "OK";
			this.BadText = "BAD";
			this.IsEnabledChanged += new DependencyPropertyChangedEventHandler( TriColorIndicator_IsEnabledChanged );
		}

		private void TriColorIndicator_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Swaps between the bright and dimmed palettes and repaints.
			this.SetColorsForEnabledState( ( bool )e.NewValue );
		}

		private void SetColorsForEnabledState( bool isEnabled )
		{
			if( isEnabled )
			{
				this.GoodColor = Colors.Green;
				this.MediumColor = Colors.DarkOrange;
				this.BadColor = Colors.Red;
			}
			else
			{
				this.GoodColor = Colors.OliveDrab;
				this.MediumColor = Colors.Chocolate;
				this.BadColor = Colors.DarkRed;
			}
			this.UpdateDisplay();
		}

		/// <summary>
		/// The color to show when the value is good
		/// </summary>
		public Color GoodColor
		{
			get
			{
				return this.goodColor;
			}
			set
			{
				this.goodColor = value;
				this.GoodBrush = new SolidColorBrush(goodColor);
				// Each brush is frozen after it is built, so it cannot be changed afterwards and
				// can be shared.
				this.GoodBrush.Freeze();
			}
		}

		/// <summary>
		/// The color to show when the value is medium
		/// </summary>
		public Color MediumColor
		{
			get
			{
				return this.mediumColor;
			}
			set
			{
				this.mediumColor = value;
				this.MediumBrush = new SolidColorBrush( mediumColor );
				this.MediumBrush.Freeze();
			}
		}

		/// <summary>
		/// The color to show when the value is bad
		/// </summary>
		public Color BadColor
		{
			get
			{
				return this.badColor;
			}
			set
			{
				this.badColor = value;
				this.BadBrush = new SolidColorBrush(badColor);
				this.BadBrush.Freeze();
			}
		}

		// Bound dependency properties for this control

		/// <summary>
		/// Value indicated by the lamp
		/// </summary>
		public double IndicatedValue
		{
			get { return ( double )GetValue( IndicatedValueProperty ); }
			set { SetValue( IndicatedValueProperty, value ); }
		}

		/// <summary>
		/// The backing store for the IndicatedValue dependency property
		/// </summary>
		public static readonly DependencyProperty IndicatedValueProperty =
				DependencyProperty.Register("IndicatedValue", typeof(double), typeof(TriColorIndicator),
					  new UIPropertyMetadata(-1.0, new PropertyChangedCallback(IndicatedValueChanged),null,true));

		private static void IndicatedValueChanged( DependencyObject d,
					 DependencyPropertyChangedEventArgs args)
		{
			TriColorIndicator theIndicator = (TriColorIndicator)d;

			theIndicator.UpdateDisplay();
		}

		/// <summary>
		/// Bad is checked before good. With both thresholds at their default of 0, the value is
		/// neither good nor bad and shows as medium. Unlike the TimeSpan control, the comparison
		/// uses the signed value with no absolute step.
		/// </summary>
		private void UpdateDisplay()
		{
			double newValue = this.IndicatedValue;

			if( this.IsBad(newValue, this.GoodThreshold, this.BadThreshold) )
			{
				this.theIndicator.StatusBrush = this.BadBrush;
				this.UpdateText(this.BadText);
			}
			else if( this.IsGood(newValue, this.GoodThreshold, this.BadThreshold) )
			{
				this.theIndicator.StatusBrush = this.GoodBrush;
				this.UpdateText(this.GoodText);
			}
			else
			{
				this.theIndicator.StatusBrush = this.MediumBrush;
				this.UpdateText(this.MediumText);
			}
		}


		/// <summary>
		/// Plain properties: changing a threshold does not repaint until the value or the enabled
		/// state changes.
		/// </summary>
		public double GoodThreshold
		{
			get;
			set;
		}

		public double BadThreshold
		{
			get;
			set;
		}

		/// <summary>
		/// When IsValueVisible is set, the number replaces the state text.
		/// </summary>
		private void UpdateText( string text )
		{
			if( this.IsValueVisible )
			{
				this.ShowValue();
			}
			else
			{
				this.ShowText( text );
			}
		}

		private void ShowValue()
		{
			// Uses double.ToString() with the current culture, followed by ValueSuffix.
			this.ShowText( this.IndicatedValue.ToString() + this.ValueSuffix );
		}

		private void ShowText( string s )
		{
			// With IsTextVisible false the status text is always emptied, whatever is passed in.
			if( this.IsTextVisible )
			{
				this.theIndicator.StatusText = s;
			}
			else
			{
				this.theIndicator.StatusText = string.Empty;
			}
		}

		private bool IsBetween( double value, double goodThreshold,
				double badThreshold )
		{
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

		private bool IsGood( double value, double goodThreshold,
				double badThreshold )
		{
			bool reversed = goodThreshold < badThreshold;
			return ( ( goodThreshold > badThreshold ) && ( value > this.GoodThreshold ) )
				|| ( ( reversed ) && ( value < this.GoodThreshold ) );
		}

		private bool IsBad( double value, double goodThreshold,
				double badThreshold )
		{
			bool reversed = goodThreshold > badThreshold;
			return ( ( badThreshold > goodThreshold ) && ( value > this.BadThreshold ) )
				|| ( ( reversed ) && ( value < this.BadThreshold ) );
		}

		public Brush GoodBrush
		{
			get;
			set;
		}

		public Brush MediumBrush
		{
			get;
			set;
		}

		public Brush BadBrush
		{
			get;
			set;
		}


		/// <summary>
		/// Text displayed for the good state
		/// </summary>
		public string GoodText
		{
			get;
			set;
		}

		/// <summary>
		/// Text displayed for the medium state
		/// </summary>
		public string MediumText
		{
			get;
			set;
		}

		/// <summary>
		/// Text displayed for the bad state
		/// </summary>
		public string BadText
		{
			get;
			set;
		}

		/// <summary>
		/// Is indicator value visible
		/// </summary>
		public bool IsValueVisible
		{
			get
			{
				return this._isValueVisible;
			}
			set
			{
				// Turning value display on shows the number at once; turning it off leaves the old
				// text until the next update.
				this._isValueVisible = value;
				if( this._isValueVisible )
				{
					this.ShowValue();
				}
			}
		}

		/// <summary>
		/// Value indicator suffix
		/// </summary>
		public string ValueSuffix
		{
			get;
			set;
		}

		/// <summary>
		/// Text displayed
		/// </summary>
		public string Text
		{
			get
			{
				return this.theIndicator.StatusText;
			}
			set
			{
				// The text still goes through ShowText, so it is blanked when IsTextVisible is
				// false.
				this.ShowText( value );
			}
		}

		/// <summary>
		/// Is indicator text visible
		/// </summary>
		public bool IsTextVisible
		{
			get;
			set;
		}

		#region Private Stuff
		private bool _isValueVisible;
		private Color badColor;
		private Color goodColor;
		private Color mediumColor;

		#endregion
	}
}
