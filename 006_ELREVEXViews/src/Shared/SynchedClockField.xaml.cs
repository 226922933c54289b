/*
 * Shows a clock running at a fixed offset from the machine's UTC clock, or shows that offset
 * itself, in a labelled text field. Setting ReferenceTime computes TimeOffset as its difference
 * from DateTime.UtcNow at that moment. A change of TimeOffset redraws the text and starts the
 * timer assigned through UpdateTimer, and each later tick redraws it again through UpdateTime.
 * IsLive, ShowTime and ShowTimeOffset decide what UpdateTime writes into DataText. The timer's
 * Tick subscription is added when the timer is assigned and on Loaded, and removed on
 * reassignment, on Unloaded and in the finalizer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
  public partial class SynchedClockField : UserControl
  {

    public SynchedClockField()
    {
      InitializeComponent();
      TimeFormat = "HH:mm:ss";
      // Removing the handler before adding it keeps a single Tick subscription when the control is
      // loaded again, or is loaded after the UpdateTimer setter has already subscribed.
      Loaded += (s, e) => { if (_updateTimer != null) { _updateTimer.Tick -= timer_Tick; _updateTimer.Tick += timer_Tick; } };
      // Detaching here stops ticks from redrawing a control that has left the visual tree; Loaded
      // attaches the handler again.
      Unloaded += (s, e) => { if (_updateTimer != null) _updateTimer.Tick -= timer_Tick; };
    }

    private DispatcherTimer _updateTimer;

    public Orientation Orientation
    {
      set; get;
    }

    public DispatcherTimer UpdateTimer
    {
      get => _updateTimer;
      // Moves the Tick subscription from the old timer to the new one, and null only detaches. The
      // timer is not started here; it starts on the next TimeOffset change.
      set
      {
        if (_updateTimer != null)
          _updateTimer.Tick -= timer_Tick;
        _updateTimer = value;
        if (_updateTimer != null) 
          _updateTimer.Tick += timer_Tick;
      }
    }

    public static readonly DependencyProperty IsLiveProperty =
      DependencyProperty.Register("IsLive", typeof(bool), typeof(SynchedClockField), 
        new FrameworkPropertyMetadata(false, OnIsLiveChanged));

    public bool IsLive
    {
      get { return (bool)GetValue(IsLiveProperty); }
      set { SetValue(IsLiveProperty, value); }
    }

    private static void OnIsLiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      var oldIsLive = (bool)e.OldValue;
      var newIsLive = target.IsLive;
      target.OnIsLiveChanged(oldIsLive, newIsLive);
    }

    protected virtual void OnIsLiveChanged(bool oldIsLive, bool newIsLive)
    {
      // In clock mode UpdateTime stops rewriting the text while not live, so the dark gray marks a
      // time that no longer advances.
      Foreground = newIsLive ? Brushes.Black : Brushes.DarkGray;
    }

    /// <summary>
    /// The DateTime.UtcNow default is read once, when the static field is initialised, so every
    /// instance shares that same default moment.
    /// </summary>
    public static readonly DependencyProperty ReferenceTimeProperty =
      DependencyProperty.Register("ReferenceTime", typeof(DateTime), typeof(SynchedClockField),
        new FrameworkPropertyMetadata(DateTime.UtcNow, OnReferenceTimeChanged));

    public DateTime ReferenceTime
    {
      get { return (DateTime)GetValue(ReferenceTimeProperty); }
      set { SetValue(ReferenceTimeProperty, value); }
    }

    public string TimeFormat { get; set; }

    /// <summary>
    /// Reads and writes the assigned timer's interval, so UpdateTimer must be set before this
    /// property is used.
    /// </summary>
    public TimeSpan UpdateInterval {
      get => UpdateTimer.Interval;
      set => UpdateTimer.Interval = value;
    }

    private static void OnReferenceTimeChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnReferenceTimeChanged(e);
    }

    /// <summary>
    /// The offset is fixed at the moment of the change. A ReferenceTime of 12:00:05 set when UtcNow
    /// is 12:00:00 gives +5 s, and every later tick shows UtcNow plus 5 s.
    /// </summary>
    protected virtual void OnReferenceTimeChanged(DependencyPropertyChangedEventArgs e)
    {
      TimeOffset = ((DateTime)e.NewValue).Subtract(DateTime.UtcNow);
    }

    public static readonly DependencyProperty TimeOffsetProperty =
      DependencyProperty.Register("TimeOffset", typeof(TimeSpan), typeof(SynchedClockField),
        new FrameworkPropertyMetadata(TimeSpan.Zero, OnTimeOffsetChanged));

    public TimeSpan TimeOffset
    {
      get { return (TimeSpan)GetValue(TimeOffsetProperty); }
      set { SetValue(TimeOffsetProperty, value); }
    }

    private static void OnTimeOffsetChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnTimeOffsetChanged(e);
    }

    /// <summary>
    /// Redraws at once instead of waiting for the first tick, then starts the timer. UpdateTimer is
    /// dereferenced here, so a timer must be assigned before TimeOffset first changes.
    /// </summary>
    protected virtual void OnTimeOffsetChanged(DependencyPropertyChangedEventArgs e)
    {
      UpdateTime();
      UpdateTimer.Start();
    }

    #region DataTextStyleProperty

    public static readonly DependencyProperty DataTextStyleProperty =
      DependencyProperty.Register("DataTextStyle", typeof(Style), typeof(SynchedClockField),
        new FrameworkPropertyMetadata((Style)null, OnDataTextStyleChanged));

    public Style DataTextStyle
    {
      get { return (Style)GetValue(DataTextStyleProperty); }
      set { SetValue(DataTextStyleProperty, value); }
    }

    private static void OnDataTextStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnDataTextStyleChanged(e);
    }

    protected virtual void OnDataTextStyleChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    #region DataLabelStyleProperty

    public static readonly DependencyProperty DataLabelStyleProperty =
      DependencyProperty.Register("DataLabelStyle", typeof(Style), typeof(SynchedClockField),
        new FrameworkPropertyMetadata((Style)null, OnDataLabelStyleChanged));

    public Style DataLabelStyle
    {
      get { return (Style)GetValue(DataLabelStyleProperty); }
      set { SetValue(DataLabelStyleProperty, value); }
    }

    private static void OnDataLabelStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnDataLabelStyleChanged(e);
    }

    protected virtual void OnDataLabelStyleChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    public static readonly DependencyProperty ShowTimeOffsetProperty =
      DependencyProperty.Register("ShowTimeOffset", typeof(bool), typeof(SynchedClockField),
        new FrameworkPropertyMetadata(false, OnShowTimeOffsetChanged));

    public bool ShowTimeOffset
    {
      get { return (bool)GetValue(ShowTimeOffsetProperty); }
      set { SetValue(ShowTimeOffsetProperty, value); }
    }

    private static void OnShowTimeOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnShowTimeOffsetChanged(e);
    }

    protected virtual void OnShowTimeOffsetChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public static readonly DependencyProperty ShowTimeProperty =
      DependencyProperty.Register("ShowTime", typeof(bool), typeof(SynchedClockField),
        new FrameworkPropertyMetadata(true, OnShowTimeChanged));

    public bool ShowTime
    {
      get { return (bool)GetValue(ShowTimeProperty); }
      set { SetValue(ShowTimeProperty, value); }
    }

    private static void OnShowTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (SynchedClockField)d;
      target.OnShowTimeChanged(e);
    }

    protected virtual void OnShowTimeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public TextBlock DataTextBlock
    {
      get
      {
        return DataTextTB;
      }
      set
      {
        DataTextTB = value;
      }
    }

    public string LabelText
    {
      get
      {
        return DataLabelTB.Text;
      }
      set
      {
        DataLabelTB.Text = value;
      }
    }

    public string DataText
    {
      get
      {
        return DataTextBlock.Text;
      }
      set
      {
        DataTextTB.Text = value;
      }
    }

    ~SynchedClockField()
    {
      if (UpdateTimer != null)
      {
        UpdateTimer.Stop();
        UpdateTimer.Tick -= timer_Tick;
      }
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      UpdateTime();
    }

    /// <summary>
    /// Offset mode applies when ShowTimeOffset is set or ShowTime is cleared. It writes TimeOffset
    /// through ToTidyString, or "never" when ReferenceTime is DateTime.MinValue. Clock mode writes
    /// UtcNow plus TimeOffset in TimeFormat, but only while IsLive; otherwise the last text stays.
    /// </summary>
    private void UpdateTime()
    {
      if (ShowTimeOffset || !ShowTime)
      {
        // DateTime equality compares ticks only, so a MinValue of any Kind matches here.
        if (ReferenceTime == DateTime.MinValue)
        {
          DataText = "never";
          return;
        }
        DataText = TimeOffset.ToTidyString();
      }
      else
      {
        if (IsLive)
        {
          // The clock is based on UTC. With an offset of +5 s and UtcNow at 12:00:00, the default
          // HH:mm:ss format gives 12:00:05, whatever the local time zone.
          var newTime = DateTime.UtcNow;
          newTime = newTime.Add(TimeOffset);
          DataText = newTime.ToString(TimeFormat );
        }
      }
    }

  }
}
