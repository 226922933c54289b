using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELREVEX.Views.Shared
{
	/// <summary>
	/// Interaction logic for TimeTextBlock.xaml
	/// </summary>
	public partial class TimeTextBlock : UserControl
	{
		private TimeSpan _timeOffset;
		private TimeSpan _updateInterval;
		/// <summary>
		/// A DispatcherTimer, so Tick runs on the UI thread and may touch the text block directly.
		/// </summary>
		private DispatcherTimer timer;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the TimeTextBlock component.
		/// </summary>
		public TimeTextBlock()
		{
			InitializeComponent();

			// Default format shows 24-hour time with seconds.
			this.TimeFormat = "HH:mm:ss";
			// The timer must exist before UpdateInterval is set, because that setter writes
			// timer.Interval.
			this.timer = new DispatcherTimer();
			this.timer.Tick += new EventHandler(timer_Tick);
			this.UpdateInterval = TimeSpan.FromSeconds(1);
			this.timer.Start();
			this.Loaded += (s, e) => this.timer.Start();
			this.Unloaded += (s, e) => this.timer.Stop();
		}

		/// <summary>
		/// Stops the timer and unhooks Tick if the control is ever finalized.
		/// </summary>
		~TimeTextBlock()
		{
			if( this.timer != null )
			{
				this.timer.Stop();
				this.timer.Tick -= new EventHandler(this.timer_Tick);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Format string used to display the current local time
		/// </summary>
		public string TimeFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Time interval between updates
		/// </summary>
		public TimeSpan UpdateInterval
		{
			get
			{
				return this._updateInterval;
			}
			set
			{
				this._updateInterval = value;
				this.timer.Interval = value;
			}
		}

		/// <summary>
		/// What time offset to display
		/// </summary>
		public TimeSpan TimeOffset
		{
			get
			{
				return _timeOffset;
			}
			set
			{
				this._timeOffset = value;
				// The displayed time is UtcNow minus the offset, formatted with TimeFormat.
				SetDisplayTime(DateTime.UtcNow.Subtract(_timeOffset));

				// Restart the timer since this is just about to be updated; an unloaded control stays
				// stopped until Loaded starts it again
				timer.Interval = this.UpdateInterval;
				if (this.IsLoaded)
					timer.Start();
			}
		}

		public string DataText
		{
			get
			{
				return this.DataTextBlock.Text;
			}
			set
			{
				this.DataTextBlock.Text = value;
			}
		}

		/// <summary>
		/// The reference time used to calculate the time offset
		/// </summary>
		public DateTime ReferenceTime
		{
			get { return ( DateTime )GetValue( ReferenceTimeProperty ); }
			set { SetValue( ReferenceTimeProperty, value ); }
		}

		/// <summary>
		/// The backing store for the ReferenceTime dependency property
		/// </summary>
		public static readonly DependencyProperty ReferenceTimeProperty =
				DependencyProperty.Register("ReferenceTime", typeof(DateTime), typeof(TimeTextBlock),
					new FrameworkPropertyMetadata(DateTime.MinValue,
						new PropertyChangedCallback(OnReferenceTimeChanged)));

		/// <summary>
		/// Handles a change to the ReferenceTime dependency property
		/// of a(n) TimeTextBlock.
		/// </summary>
		/// <param name="d">
		/// TimeTextBlock that changed its ReferenceTime.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnReferenceTimeChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			((TimeTextBlock)d).OnReferenceTimeChanged(e );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the ReferenceTime
		/// property.
		/// </summary>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		protected virtual void OnReferenceTimeChanged( DependencyPropertyChangedEventArgs e )
		{
			// Keeps the reference time moving forward in real time. Example: a reference of
			// 10:00:00 set at 10:05:00 UTC gives an offset of 5 min, and a minute later the text
			// shows 10:01:00. Uses UtcNow, so the reference is compared as UTC.
			this.TimeOffset = DateTime.UtcNow.Subtract((DateTime)e.NewValue);
		}
		#endregion

		#region Methods
		private void timer_Tick(object sender, EventArgs e)
		{
			SetDisplayTime(DateTime.UtcNow.Subtract(TimeOffset));
		}

		/// <summary>
		/// Returns the time it was given, so callers can chain the value.
		/// </summary>
		private DateTime SetDisplayTime(DateTime theTime)
		{
			this.DataText = theTime.ToString( this.TimeFormat );
			return theTime;
		}
		#endregion
	}
}
