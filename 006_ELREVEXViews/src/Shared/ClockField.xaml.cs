/*
 * Shows either a running clock or a fixed time offset in a text block, refreshed by a dispatcher
 * timer. Setting ReferenceTime is turned into a TimeOffset relative to the current UTC time. Each
 * TimeOffset change redraws the text at once and starts the timer if the control is loaded. On
 * every tick UpdateTime picks the mode from ShowTimeOffset and ShowTime and writes DataText. The
 * timer starts in the constructor and on Loaded and stops on Unloaded, while IsLive both freezes
 * the clock text and greys the foreground.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for ClockField.xaml
    /// </summary>
    public partial class ClockField : UserControl
    {
        #region Public Properties

        #region Dependency Properties

        /// <summary>
        /// Has no change callback, so nothing in this class reacts when it changes.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(ClockField),
            new PropertyMetadata( Orientation.Vertical ) );

        public static readonly DependencyProperty IsLiveProperty = DependencyProperty.Register(
            nameof(IsLive),
            typeof(bool),
            typeof(ClockField),
            new FrameworkPropertyMetadata( true, new PropertyChangedCallback( OnIsLiveChanged ) ) );

        /// <summary>
        /// The default is the UtcNow read once when this static field is initialized, and a default
        /// never raises the change callback, so TimeOffset stays zero until ReferenceTime is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ReferenceTimeProperty = DependencyProperty.Register(
            nameof(ReferenceTime),
            typeof(DateTime),
            typeof(ClockField),
            new FrameworkPropertyMetadata( DateTime.UtcNow, new PropertyChangedCallback( OnReferenceTimeChanged ) ) );

        public static readonly DependencyProperty TimeOffsetProperty = DependencyProperty.Register(
            nameof(TimeOffset),
            typeof(TimeSpan),
            typeof(ClockField),
            new FrameworkPropertyMetadata( TimeSpan.Zero, new PropertyChangedCallback( OnTimeOffsetChanged ) ) );
        
        public static readonly DependencyProperty DataTextStyleProperty = DependencyProperty.Register(
            nameof(DataTextStyle),
            typeof(Style),
            typeof(ClockField),
            new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnDataTextStyleChanged ) ) );

        public static readonly DependencyProperty DataLabelStyleProperty = DependencyProperty.Register(
            nameof(DataLabelStyle),
            typeof(Style),
            typeof(ClockField),
            new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnDataLabelStyleChanged ) ) );

        public static readonly DependencyProperty ShowTimeOffsetProperty = DependencyProperty.Register(
            nameof(ShowTimeOffset),
            typeof(bool),
            typeof(ClockField),
            new FrameworkPropertyMetadata( false, new PropertyChangedCallback( OnShowTimeOffsetChanged ) ) );

        public static readonly DependencyProperty ShowTimeProperty = DependencyProperty.Register(
            nameof(ShowTime),
            typeof(bool),
            typeof(ClockField),
            new FrameworkPropertyMetadata( true, new PropertyChangedCallback( OnShowTimeChanged ) ) );
        
        #endregion

        public Orientation Orientation
        {
            get { return (Orientation)GetValue( OrientationProperty ); }
            set { SetValue( OrientationProperty, value ); }
        }

        #region Dependency Passthrough
        
        public bool IsLive
        {
            get { return (bool)GetValue( IsLiveProperty ); }
            set { SetValue( IsLiveProperty, value ); }
        }

        private static void OnIsLiveChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ClockField clockField = (ClockField)d;

            bool oldIsLive = (bool)e.OldValue;
            bool newIsLive = clockField.IsLive;

            clockField.OnIsLiveChanged( oldIsLive, newIsLive );
        }

        /// <summary>
        /// Only recolours the text; freezing the clock happens in UpdateTime, which skips writing
        /// while IsLive is false. Assigning Foreground here sets a local value, which takes
        /// precedence over a style setter.
        /// </summary>
        protected virtual void OnIsLiveChanged( bool oldIsLive, bool newIsLive )
        {
            Foreground = newIsLive ? Brushes.Black : Brushes.DarkGray;
        }

        /// <summary>
        /// Passed to DateTime.ToString in clock mode; the constructor sets HH:mm:ss.
        /// </summary>
        public string TimeFormat { get; set; }
        public TimeSpan UpdateInterval
        {
            get { return UpdateTimer.Interval; }
            set { UpdateTimer.Interval = value; }
        }

        /// <summary>
        /// Replaces only the field that DataText writes to, not the element the markup placed in
        /// the visual tree.
        /// </summary>
        public TextBlock DataTextBlock
        {
            get { return DataTextTB; }
            set { DataTextTB = value; }
        }

        public string LabelText
        {
            get { return DataLabelTB.Text; }
            set { DataLabelTB.Text = value; }
        }

        /// <summary>
        /// The getter goes through DataTextBlock and the setter through DataTextTB, which is the
        /// same field, so both see a block swapped in via DataTextBlock.
        /// </summary>
        public string DataText
        {
            get { return DataTextBlock.Text; }
            set { DataTextTB.Text = value; }
        }

        public DateTime ReferenceTime
        {
            get { return (DateTime)GetValue( ReferenceTimeProperty ); }
            set { SetValue( ReferenceTimeProperty, value ); }
        }

        private static void OnReferenceTimeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ClockField)d ).OnReferenceTimeChanged( e );
        }

        protected virtual void OnReferenceTimeChanged( DependencyPropertyChangedEventArgs e )
        {
            // Stores the reference's distance from now rather than the time itself; e.g. a
            // ReferenceTime of 12:00:05 set when UtcNow is 12:00:00 gives +5 s. Subtraction
            // ignores DateTime.Kind, so a local-time value is read as UTC. The new TimeOffset
            // fires OnTimeOffsetChanged only if it differs from the old one.
            TimeOffset = (DateTime)e.NewValue - DateTime.UtcNow;
        }

        public TimeSpan TimeOffset
        {
            get { return (TimeSpan)GetValue( TimeOffsetProperty ); }
            set { SetValue( TimeOffsetProperty, value ); }
        }

        private static void OnTimeOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClockField)d).OnTimeOffsetChanged(e);
        }

        protected virtual void OnTimeOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            // Redraws at once instead of waiting up to one interval for the next tick.
            UpdateTime();
            // An unloaded clock stays stopped until Loaded starts it again.
            if (IsLoaded)
                UpdateTimer.Start();
        }

        public Style DataTextStyle
        {
            get { return (Style)GetValue( DataTextStyleProperty ); }
            set { SetValue( DataTextStyleProperty, value ); }
        }

        private static void OnDataTextStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((ClockField)d).OnDataTextStyleChanged(e);
        }

        protected virtual void OnDataTextStyleChanged( DependencyPropertyChangedEventArgs e )
        {
        }

        public Style DataLabelStyle
        {
            get { return (Style)GetValue( DataLabelStyleProperty ); }
            set { SetValue( DataLabelStyleProperty, value ); }
        }

        private static void OnDataLabelStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ClockField)d ).OnDataLabelStyleChanged( e );
        }

        protected virtual void OnDataLabelStyleChanged( DependencyPropertyChangedEventArgs e )
        {
        }

        public bool ShowTimeOffset
        {
            get { return (bool)GetValue( ShowTimeOffsetProperty ); }
            set { SetValue( ShowTimeOffsetProperty, value ); }
        }

        private static void OnShowTimeOffsetChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ClockField)d ).OnShowTimeOffsetChanged( e );
        }

        /// <summary>
        /// Empty, like the ShowTime hook: a new display mode appears only on the next tick or the
        /// next TimeOffset change, since only UpdateTime reads these flags.
        /// </summary>
        protected virtual void OnShowTimeOffsetChanged( DependencyPropertyChangedEventArgs e )
        {
        }

        public bool ShowTime
        {
            get { return (bool)GetValue( ShowTimeProperty ); }
            set { SetValue( ShowTimeProperty, value ); }
        }

        private static void OnShowTimeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ClockField)d ).OnShowTimeChanged( e );
        }

        protected virtual void OnShowTimeChanged( DependencyPropertyChangedEventArgs e )
        {
        }
        #endregion
        #endregion

        #region Contructor
        public ClockField()
        {
            // Runs first because the markup creates DataTextTB and DataLabelTB, which the property
            // setters and UpdateTime write to.
            InitializeComponent();

            TimeFormat = "HH:mm:ss";

            // DispatcherTimer raises Tick on the dispatcher of the creating thread, so timer_Tick
            // can write the text block directly.
            UpdateTimer = new DispatcherTimer();
            UpdateTimer.Tick += new EventHandler( timer_Tick );
            UpdateTimer.Interval = TimeSpan.FromSeconds( 1 );
            UpdateTimer.Start();
            // A running timer keeps the control alive, so it runs only while the control is shown.
            Loaded += (s, e) => UpdateTimer.Start();
            Unloaded += (s, e) => UpdateTimer.Stop();
        }
        #endregion

        #region Destructor, event handlers and helper methods
        /// <summary>
        /// A finalizer also runs for an object whose constructor threw, for example in
        /// InitializeComponent, before UpdateTimer was assigned; the null check covers that case.
        /// </summary>
        ~ClockField()
        {
            if( UpdateTimer != null )
            {
                UpdateTimer.Stop();
                UpdateTimer.Tick -= new EventHandler( timer_Tick );
            }
        }

        private void timer_Tick( object sender, EventArgs e )
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            // Offset mode is chosen when ShowTimeOffset is set or the time is hidden. It shows the
            // stored TimeOffset, which is not recomputed per tick, so each tick writes the same
            // text until ReferenceTime or TimeOffset changes. IsLive is not consulted here.
            if( ShowTimeOffset || !ShowTime )
            {
                // DateTime.MinValue is reported as "never"; its offset from now would otherwise be
                // a span of thousands of years.
                if( ReferenceTime == DateTime.MinValue )
                {
                    DataText = "never";
                }
                else
                {
                    DataText = TimeOffset.ToTidyString();
                }
            }
            else
            {
                // When not live nothing is written, so the last clock reading stays on screen.
                if( IsLive )
                {
                    DateTime dataTime = DateTime.UtcNow;
                    // Example: a TimeOffset of -30 s at UtcNow 12:00:10 gives 11:59:40 with the
                    // HH:mm:ss format.
                    dataTime = dataTime.Add( TimeOffset );
                    DataText = dataTime.ToString( TimeFormat );
                }
            }
        }

        private DispatcherTimer UpdateTimer;
        #endregion
    }
}
