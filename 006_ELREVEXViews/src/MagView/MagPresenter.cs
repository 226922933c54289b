/*
 * Keeps a set of WPF dependency properties in step with a mag device, its sensor structure, the
 * view selection model and the analysis series controller, so that an IMagView bound to it can
 * show the main reading, sensor flags, slot labels and time warnings. The constructor stores its
 * services, binds IsNowMode and MainFullScale to the view selection model, derives the
 * structure-based flags in BindToMag, hands itself to the view and subscribes to aggregated events
 * on the UI thread. BindToMag runs again whenever the Mag property is replaced, the mag reports a
 * new Structure or the series list changes. Each call also rebuilds the IsSampling binding, whose
 * change hook picks the sampling brush. Each mag reading refreshes the main value and the
 * worst-case signal, gradient and leak fields. Time error events fill reason strings, and a
 * two-second timer hides the auto-correct warning again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Dialogs.SetTime;
using ELREVEX.Views.Error;
using ELREVEX.Views.Events;
using ELREVEX.Views.MagPlot.Tools;
using ELREVEX.Views.Setup;
using ELREVEX.Views.SensorSelector;
using Unity;

namespace ELREVEX.Views.MagView
{
    /// <summary>
    /// Derives from DependencyObject so its values can be dependency properties, which may only be
    /// read and written on the thread that created the object; every subscription in
    /// SubscribeToEvents delivers on the UI thread.
    /// </summary>
    public class MagPresenter : DependencyObject, IMagPresenter, ISyncSetupPresentationModel
    {
        /// <summary>
        /// Restarted by each non-Ok auto-correct warning and stopped on its first tick, so the
        /// warning stays visible for two seconds after the most recent one.
        /// </summary>
        private readonly DispatcherTimer AutoCorrectTimeWarningTimer;
        /// <summary>
        /// Pen brush of the main series, kept from the last BindToMag that found a main series and
        /// null until one does; SetSamplingBrush shows it while sampling.
        /// </summary>
        private SolidColorBrush MainReadingBrush;

        /// <summary>
        /// Within this class only OnReadingTimeError sets this, so it keeps the previous error text
        /// until the next error event arrives.
        /// </summary>
        public static readonly DependencyProperty OutOfSyncReasonProperty =
    DependencyProperty.Register("OutOfSyncReason", typeof(string), typeof(MagPresenter), new PropertyMetadata(""));

        public string OutOfSyncReason
        {
            get => (string)GetValue(OutOfSyncReasonProperty);
            set => SetValue(OutOfSyncReasonProperty, value);
        }

        /// <summary>
        /// Filled by OnAutoCorrectTimeWarning, either from the event's own message or from a
        /// description built from its fields.
        /// </summary>
        public static readonly DependencyProperty AutoCorrectReasonProperty =
    DependencyProperty.Register("AutoCorrectReason", typeof(string), typeof(MagPresenter), new PropertyMetadata(""));

        public string AutoCorrectReason
        {
            get => (string)GetValue(AutoCorrectReasonProperty);
            set => SetValue(AutoCorrectReasonProperty, value);
        }

        /// <summary>
        /// Raised by OnAutoCorrectTimeWarning and lowered again by the timer tick two seconds
        /// later.
        /// </summary>
        public static readonly DependencyProperty ShowAutoCorrectWarningProperty =
    DependencyProperty.Register("ShowAutoCorrectWarning", typeof(bool), typeof(MagPresenter), new PropertyMetadata(default(bool)));

        public bool ShowAutoCorrectWarning
        {
            get => (bool)GetValue(ShowAutoCorrectWarningProperty);
            set => SetValue(ShowAutoCorrectWarningProperty, value);
        }


        /// <summary>
        /// Each handler writes dependency properties or calls into the view, both of which need the
        /// owning thread, hence ThreadOption.UIThread on every subscription. Live and test readings
        /// share OnMagReadingReceived, so both feed the same display fields.
        /// </summary>
        private void SubscribeToEvents()
        {
            // This is the subscription the finalizer removes again.
            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Subscribe(OnMagDataReceived, ThreadOption.UIThread);
            EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.UIThread);
            EventAggregator.GetEvent<TestMagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.UIThread);
            EventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(OnLicenseStatusChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<AppSettingChangedEvent>().Subscribe(OnAppSettingChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<MainAltimeterChangedEvent>().Subscribe(OnMainAltimeterChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<MainDepthSensorChangedEvent>().Subscribe(OnMainDepthSensorChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<MainSensorSlotChangesViewedEvent>().Subscribe(OnMainSensorSlotChangesViewedEvent, ThreadOption.UIThread);

            EventAggregator.GetEvent<AutoCorrectTimeWarningEvent>().Subscribe(OnAutoCorrectTimeWarning, ThreadOption.UIThread);

            EventAggregator.GetEvent<ReadingTimeErrorEvent>().Subscribe(OnReadingTimeError, ThreadOption.UIThread);
            EventAggregator.GetEvent<SeriesListChangedEvent>().Subscribe(OnSeriesListChanged, ThreadOption.UIThread);
        }

        /// <summary>
        /// BindToMag re-reads SeriesList and the main series from the controller, so both follow
        /// the new list.
        /// </summary>
        private void OnSeriesListChanged(SeriesListChangedEventArgs obj)
        {
            BindToMag();
        }

        /// <summary>
        /// The error type and span use their default string forms, and the event message follows on
        /// its own line. No check on an Ok flag is made here, unlike OnAutoCorrectTimeWarning.
        /// </summary>
        private void OnReadingTimeError(ReadingTimeErrorEventArgs evArgs)
        {
            var timeSpanDescription = $"Reading time was {evArgs.ErrorType} by {evArgs.ErrorSpan}";
            OutOfSyncReason = timeSpanDescription + "\n" + evArgs.Message;
        }

        /// <summary>
        /// Ok events return at once, so they neither show the warning nor extend the time it stays
        /// up.
        /// </summary>
        private void OnAutoCorrectTimeWarning(ReadingTimeErrorEventArgs evArgs)
        {
            if (evArgs.ErrorType == TimeErrorFlag.Ok)
            {
                return;
            }
            // Stopping before starting resets the interval: a second warning one second after the
            // first keeps the banner up until two seconds after the second, three seconds in all.
            AutoCorrectTimeWarningTimer.Stop();
            AutoCorrectTimeWarningTimer.Start();
            var timeSpanDescription = evArgs.ErrorSpan.ToTidyString();
            // A non-null event message wins; only when it is null is the text built from the
            // device type, the error type and the span's ToTidyString form.
            AutoCorrectReason = evArgs.Message ?? $"{evArgs.DeviceType} reading time {evArgs.ErrorType} by {timeSpanDescription}";
            // The warning stays hidden while the view shows its test sampling button, although the
            // reason text and the timer are still updated.
            ShowAutoCorrectWarning = !View.ShowTestSamplingButton;
        }

        /// <summary>
        /// Stops itself so it fires once per warning; the next warning starts it again.
        /// </summary>
        private void AutoCorrectTimeWarningTimer_Tick(object sender, EventArgs e)
        {
            AutoCorrectTimeWarningTimer.Stop();
            ShowAutoCorrectWarning = false;
        }

        /// <summary>
        /// Clears the review flag when a MainSensorSlotChangesViewedEvent arrives. The flag starts
        /// true and is set again by the depth and altimeter change handlers when more than one
        /// sensor of that type exists.
        /// </summary>
        private void OnMainSensorSlotChangesViewedEvent(EventArgs obj)
        {
            MainSensorChangeNeedsReview = false;
        }

        #region Dependency property DepthLabel : string

        /// <summary>
        /// Starts as plain "DEPTH"; OnMainDepthSensorChanged appends the upper-cased short form of
        /// the main depth slot id.
        /// </summary>
        public static readonly DependencyProperty DepthLabelProperty = DependencyProperty.Register(
            "DepthLabel", typeof(string), typeof(MagPresenter),
            new PropertyMetadata("DEPTH"));

        public string DepthLabel
        {
            get => (string)GetValue(DepthLabelProperty);
            set => SetValue(DepthLabelProperty, value);
        }

        #endregion

        #region Dependency property AltitudeLabel : string

        public static readonly DependencyProperty AltitudeLabelProperty = DependencyProperty.Register(
            "AltitudeLabel", typeof(string), typeof(MagPresenter),
            new PropertyMetadata("ALTITUDE"));

        public string AltitudeLabel
        {
            get => (string)GetValue(AltitudeLabelProperty);
            set => SetValue(AltitudeLabelProperty, value);
        }

        #endregion

        #region Dependency property MainSensorChangeNeedsReview: bool

        /// <summary>
        /// Defaults to true, so review is requested before any main sensor change event has been
        /// handled.
        /// </summary>
        public static readonly DependencyProperty MainSensorChangeNeedsReviewProperty = DependencyProperty.Register(
            "MainSensorChangeNeedsReview", typeof(bool), typeof(MagPresenter),
            new PropertyMetadata(true));


        public bool MainSensorChangeNeedsReview
        {
            get => ((bool)GetValue(MainSensorChangeNeedsReviewProperty));
            set => SetValue(MainSensorChangeNeedsReviewProperty, value);
        }


        #endregion

        /// <summary>
        /// Counts pressure sensors across the structure's whole SensorList. Two make the flag true
        /// and one makes it false, which also clears a flag an altimeter change set earlier.
        /// </summary>
        private void OnMainDepthSensorChanged(PropertyChangedEventArgs obj)
        {
            MainSensorChangeNeedsReview = Mag.Structure.SensorList.Count(s => s.Type == SensorType.Pressure) > 1;
            // Rebuilt from the current main depth slot: for a short slot string s the label
            // becomes "DEPTH " followed by s in upper case.
            DepthLabel = "DEPTH " + SlotId.ToShortString(Mag.MainDepthSensorSlotId).ToUpper();
        }

        /// <summary>
        /// Same rule as the depth handler but counting altimeters, so each handler overwrites the
        /// shared review flag from its own sensor type alone.
        /// </summary>
        private void OnMainAltimeterChanged(PropertyChangedEventArgs obj)
        {
            MainSensorChangeNeedsReview = Mag.Structure.SensorList.Count(s => s.Type == SensorType.Altimeter) > 1;
            AltitudeLabel = "ALTITUDE " + SlotId.ToShortString(Mag.MainAltimeterSlotId).ToUpper();
        }


        /// <summary>
        /// Shared by live and test readings. A null reading is ignored. A reading with no mag
        /// entries still refreshes the main value, but it leaves the worst-case fields at their
        /// previous values, or at their defaults of 1000 and false.
        /// </summary>
        private void OnMagReadingReceived(MagDataEventArgs args)
        {
            if (args.MagReading == null)
            {
                return;
            }

            // With no main series from the last BindToMag, the displayed value is left as it was.
            if (MainSeries != null)
            {
                // The series extracts its own value from the reading and formats it with its
                // FormatString.
                MainReadingValue = MainSeries.GetValue(args.MagReading).ToString(MainSeries.FormatString);
            }

            if (args.MagReading.Mags.Any())
            {
                var mags = args.MagReading.Mags;
                // Minimum over all mag entries; for strengths 800, 450 and 900 the shown value is
                // 450.
                WorstSignalStrength = mags.Min(msr => msr.SignalStrength);
                AnyGradientCondition = mags.Any(msr => msr.GradientCondition);
                // Taken from the reading itself rather than from the per-mag entries, yet only
                // updated when the reading has at least one mag entry.
                WorstLeakSensor = args.MagReading.LeakSensor;
            }
        }

        /// <summary>
        /// Any setting change, whatever its property name, makes the view recompute its distance
        /// indicator thresholds.
        /// </summary>
        private void OnAppSettingChanged(PropertyChangedEventArgs args)
        {
            View.SetDistanceIndicatorThresholds();
        }

        private void OnLicenseStatusChanged(EventArgs obj)
        {
            SetLicensedUi();
        }

        /// <summary>
        /// Target analysis controls are visible only when the licence grants that feature; this
        /// runs at construction and on every licence status change.
        /// </summary>
        private void SetLicensedUi()
        {
            TargetAnalysisUiVisibility = Licence.HasPermission(LicenceFeature.TargetAnalysis) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Order matters here. Setting Mag fires OnMagChanged, which runs BindToMag at once, so
        /// SeriesController and ViewSelectionModel are already assigned by then. BindToMag is then
        /// called again explicitly. Bindings exist before the view receives this presenter as its
        /// Model, and Mag.PropertyChanged is hooked so that a replaced structure triggers a rebind.
        /// </summary>
        public MagPresenter(IUnityContainer container, IEventAggregator eventAggregator,
            IMagView magView, IMag mag, IGPS gps, ISyncMaster syncMaster, ITransceiver transceiver, IViewSelectionModel vsm, IErrorMonitorPresentationModel errorsPm, ISeriesController seriesController, ILicence licence)
        {
            Container = container;
            EventAggregator = eventAggregator;
            ViewSelectionModel = vsm;
            ErrorMonitorPresentationModel = errorsPm;
            SeriesController = seriesController;
            Licence = licence;
            View = magView;
            SyncMaster = syncMaster;
            Transceiver = transceiver;
            // Resolves the container registration named "Current" for the sensor selector model.
            StructureModel = container.Resolve<ISensorSelectorPresentationModel>("Current");
            SeriesList = SeriesController.SeriesList;
            Mag = mag;
            GPS = gps;
            BindToViewSelectionModel();
            BindToMag();
            View.Model = this;
            View.Container = container;
            Mag.PropertyChanged += Mag_PropertyChanged;
            SubscribeToEvents();
            // Replaces the brush BindToMag chose just before. It holds until IsSampling changes or
            // BindToMag runs again.
            SamplingBrush = Brushes.SandyBrown;
            SetLicensedUi();
            // Two-second timer used only to hide the auto-correct warning; its tick stops it
            // again.
            AutoCorrectTimeWarningTimer = new DispatcherTimer();
            AutoCorrectTimeWarningTimer.Interval = TimeSpan.FromSeconds(2);
            AutoCorrectTimeWarningTimer.Tick += AutoCorrectTimeWarningTimer_Tick;
        }

        #region UnityContainer

        public IUnityContainer Container { get; }

        #endregion

        private IEventAggregator EventAggregator { get; set; }

        public IErrorMonitorPresentationModel ErrorMonitorPresentationModel { get; }
        public ISeriesController SeriesController { get; }
        public ILicence Licence { get; }

        protected AnalysisSeriesList SeriesList { get; set; }


        #region Dependency property TargetAnalysisUiVisibility

        /// <summary>
        /// A plain property, not a dependency property; SetLicensedUi is its writer in this class.
        /// </summary>
        public Visibility TargetAnalysisUiVisibility { get; set; }


        #endregion

        #region Dependency property View : IMagView

        public IMagView View
        {
            get;
            set
            ;
        }

        #endregion

        #region Dependency property SyncMaster : ISyncMaster

        /// <summary>
        /// Dependency property whose change callback forwards old and new values to a virtual hook.
        /// Nothing else in this class reads SyncMaster.
        /// </summary>
        public static readonly DependencyProperty SyncMasterProperty = DependencyProperty.Register(
            name: "SyncMaster", propertyType: typeof(ISyncMaster), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: null
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnSyncMasterChanged
            )
        );

        public ISyncMaster SyncMaster
        {
            get { return (ISyncMaster)GetValue(SyncMasterProperty); }
            set { SetValue(SyncMasterProperty, value); }
        }

        /// <summary>
        /// Casts the owner and takes the old value from the event args and the new one back from
        /// the property. The other static callbacks below follow the same shape.
        /// </summary>
        private static void OnSyncMasterChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldSyncMaster = (ISyncMaster)e.OldValue;
            var newSyncMaster = myClass.SyncMaster;
            myClass.OnSyncMasterChanged(oldSyncMaster, newSyncMaster);
        }


        /// <summary>
        /// Empty hook; an override sees every SyncMaster change.
        /// </summary>
        protected virtual void OnSyncMasterChanged(
            ISyncMaster oldSyncMaster, ISyncMaster newSyncMaster)
        {
        }

        #endregion

        #region EasyNet

        public ITransceiver Transceiver { get; }

        public bool IsFourPortTxcvr { get; set; }

        #endregion

        #region Dependency property StructureModel : ISensorSelectorPresentationModel

        #endregion

        #region Dependency property Model : IMagModel - Runs the analysis

        public ISensorSelectorPresentationModel StructureModel { get; set; }

        public IGPS GPS { get; set; }

        public void Run()
        {
        }
        #endregion

        #region Tools

        /// <summary>
        /// Releases any mouse capture before the tool change is published. The event carries this
        /// presenter as sender together with the chosen tool.
        /// </summary>
        public void SelectTool(IMagPlotTool selectedTool)
        {
            Mouse.Capture(null);
            EventAggregator.GetEvent<MagPlotToolChangedEvent>()
                .Publish(new MagPlotChangeToolEventArgs(this, selectedTool));
        }
        #endregion

        /// <summary>
        /// Runs on the finalizer thread and unsubscribes OnMagDataReceived from the serial port
        /// data event.
        /// </summary>
        ~MagPresenter()
        {
            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Unsubscribe(OnMagDataReceived);
        }

        /// <summary>
        /// Only data from the mag device pulses the view's data indicator; other device types are
        /// ignored.
        /// </summary>
        private void OnMagDataReceived(SerialPortDataEventArgs args)
        {
            if (args.DeviceType == DeviceType.Mag)
            {
                View.DataPulse();
            }
        }

        /// <summary>
        /// Only a change of the Structure property triggers a rebind; the name is compared as a
        /// literal string.
        /// </summary>
        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Structure")
            {
                BindToMag();
            }
        }

        /// <summary>
        /// Rebuilds all state derived from the current Mag structure and series list. It is called
        /// from the constructor, OnMagChanged, Mag_PropertyChanged and OnSeriesListChanged, so it
        /// runs many times. Each call replaces the IsSampling binding instead of adding another.
        /// </summary>
        private void BindToMag()
        {
            SeriesList = SeriesController.SeriesList;
            HasAltimeter = Mag.Structure.HasEnabled(SensorType.Altimeter);
            HasPressureSensor = Mag.Structure.HasEnabled(SensorType.Pressure);
            HasVectorMag = Mag.Structure.HasVectorMag;
            IsGradiometer = Mag.Structure.IsGradiometer;
            // True when the enabled sensors in slots include more than one pressure sensor or more
            // than one altimeter. Two pressure sensors and one altimeter give true; one of each
            // gives false.
            HasSensorChoices = Mag.Structure.EnabledSensorsInSlot().Count(s => s.SensorType == SensorType.Pressure) > 1 ||
                               Mag.Structure.EnabledSensorsInSlot().Count(s => s.SensorType == SensorType.Altimeter) > 1;
            IsMagArray = Mag.Structure.MagType == MagType.PodArray;

            // When the controller returns null, the units, brush and display name below keep their
            // earlier values.
            MainSeries = SeriesController.GetMainSeries(Mag.Structure);

            if (MainSeries != null)
            {
                MainReadingUnits = MainSeries?.Units;
                MainReadingBrush = MainSeries?.PenBrush;
                // The suffix follows the units: a series shown as "Mag1" whose units equal
                // AnalysisSeries.GradientUnits becomes "Mag1 Gradient", and with any other units
                // "Mag1 Field".
                MainDisplayName =
                    $"{MainSeries?.DisplayName}{(MainSeries?.Units == AnalysisSeries.GradientUnits ? " Gradient" : " Field")}";
            }

            // Source is the Mag object held at this moment, so a replaced Mag needs this binding
            // rebuilt, which OnMagChanged does through BindToMag. FallbackValue false applies when
            // the path cannot be resolved.
            var samplingBinding = new Binding("IsSampling")
            {
                Source = Mag,
                Mode = BindingMode.OneWay,
                FallbackValue = false
            };
            BindingOperations.SetBinding(this, IsSamplingProperty, samplingBinding);
            // Refreshed explicitly because MainReadingBrush may have changed while IsSampling did
            // not, in which case OnIsSamplingChanged would not fire.
            SetSamplingBrush(IsSampling);
        }

        private void SetSamplingBrush(bool isSampling)
        {
            // Main series brush while sampling, light gray otherwise; with IsSampling false the
            // brush is light gray whatever the series colour.
            SamplingBrush = isSampling ? MainReadingBrush : Brushes.LightGray;
        }

        /// <summary>
        /// Source is the ViewSelectionModel object present at call time.
        /// OnViewSelectionModelChanged does nothing, so a later replacement of ViewSelectionModel
        /// leaves these bindings on the old object.
        /// </summary>
        protected void BindToViewSelectionModel()
        {
            // TwoWay, so writing IsNowMode on this presenter also writes IsNowMode on the view
            // selection model.
            var isAnalyzingBinding = new Binding("IsNowMode")
            {
                Source = ViewSelectionModel,
                Mode = BindingMode.TwoWay,
                FallbackValue = false
            };
            BindingOperations.SetBinding(this, IsNowModeProperty, isAnalyzingBinding);

            // OneWay with a fallback of 0.0, matching MainFullScale's default.
            var fsBinding = new Binding("MainFullScale")
            {
                Source = ViewSelectionModel,
                Mode = BindingMode.OneWay,
                FallbackValue = 0.0
            };
            BindingOperations.SetBinding(this, MainFullScaleProperty, fsBinding);
        }

        #region Dependency property SamplingBrush : Brush

        /// <summary>
        /// Brush for the sampling state, written by SetSamplingBrush and once in the constructor;
        /// its hook is empty.
        /// </summary>
        public static readonly DependencyProperty SamplingBrushProperty = DependencyProperty.Register(
            name: "SamplingBrush", propertyType: typeof(Brush), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: null
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnSamplingBrushChanged
            )
        );

        public Brush SamplingBrush
        {
            get => (Brush)GetValue(SamplingBrushProperty);
            set => SetValue(SamplingBrushProperty, value);
        }


        private static void OnSamplingBrushChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldSamplingBrush = (Brush)e.OldValue;
            var newSamplingBrush = myClass.SamplingBrush;
            myClass.OnSamplingBrushChanged(oldSamplingBrush, newSamplingBrush);
        }

        protected virtual void OnSamplingBrushChanged(
            Brush oldSamplingBrush, Brush newSamplingBrush)
        {
        }

        #endregion

        #region Dependency property IsSampling : bool

        /// <summary>
        /// Bound one-way to Mag.IsSampling in BindToMag; unlike most hooks here, its hook does
        /// work.
        /// </summary>
        public static readonly DependencyProperty IsSamplingProperty = DependencyProperty.Register(
            name: "IsSampling", propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnIsSamplingChanged
            )
        );

        public bool IsSampling
        {
            get => (bool)GetValue(IsSamplingProperty);
            set => SetValue(IsSamplingProperty, value);
        }

        private static void OnIsSamplingChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldIsSampling = (bool)e.OldValue;
            var newIsSampling = myClass.IsSampling;
            myClass.OnIsSamplingChanged(oldIsSampling, newIsSampling);
        }

        /// <summary>
        /// Keeps SamplingBrush in step with the sampling state; an override that skips the base
        /// call loses this update.
        /// </summary>
        protected virtual void OnIsSamplingChanged(bool oldIsSampling, bool newIsSampling)
        {
            SetSamplingBrush(newIsSampling);
        }

        #endregion

        #region Dependency property IsNowMode: bool

        /// <summary>
        /// Two-way bound to the view selection model in BindToViewSelectionModel; the hook is
        /// empty.
        /// </summary>
        public static readonly DependencyProperty IsNowModeProperty = DependencyProperty.Register(
            name: "IsNowMode", propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnIsNowModeChanged
            )
        );

        public bool IsNowMode
        {
            get => ((bool)GetValue(IsNowModeProperty));
            set => SetValue(IsNowModeProperty, value);
        }

        private static void OnIsNowModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((MagPresenter)d).OnIsNowModeChanged(e);

        protected virtual void OnIsNowModeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Dependency property Mag : IMag

        /// <summary>
        /// Setting a different Mag runs BindToMag through OnMagChanged, rebuilding the
        /// structure-derived state and the IsSampling binding against the new object.
        /// Mag_PropertyChanged is attached in the constructor only.
        /// </summary>
        public static readonly DependencyProperty MagProperty = DependencyProperty.Register(
            name: "Mag", propertyType: typeof(IMag), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: null
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMagChanged
            )
        );

        public IMag Mag
        {
            get => ((IMag)GetValue(MagProperty));
            set => SetValue(MagProperty, value);
        }

        #region Button Click

        #region Test Event handlers

        /// <summary>
        /// Refuses only when the connection status is Disconnected, telling the user and returning;
        /// any other status opens the set-time dialog resolved from the container.
        /// </summary>
        public void SetTimeManually()
        {
            if (Mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                User.Tell("Mag disconnected.\nCan't set time.", false);
                return;
            }

            var v = Container.Resolve<SetTimeView>();
            v.ShowDialog();
        }

        #endregion

        #endregion

        private static void OnMagChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e) =>
            ((MagPresenter)d).OnMagChanged(e);

        /// <summary>
        /// An override should call the base to keep the rebind that follows a new Mag.
        /// </summary>
        protected virtual void OnMagChanged(DependencyPropertyChangedEventArgs e)
        {
            BindToMag();
        }

        #endregion

        /// <summary>
        /// Main analysis series chosen by the series controller for the current structure; null
        /// when none was returned, which the reading handler and BindToMag check.
        /// </summary>
        protected AnalysisSeries MainSeries { get; set; }

        #region Dependency property IsGradiometer : bool - Hack used to hide 'depth' and 'alt' reading fields in WPF

        /// <summary>
        /// Copied from Structure.IsGradiometer in BindToMag; the hook is empty.
        /// </summary>
        public static readonly DependencyProperty IsGradiometerProperty = DependencyProperty.Register(
            name: "IsGradiometer", propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnIsGradiometerChanged
            )
        );

        public bool IsGradiometer
        {
            get => ((bool)GetValue(IsGradiometerProperty));
            set => SetValue(IsGradiometerProperty, value);
        }


        private static void OnIsGradiometerChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldIsGradiometer = (bool)e.OldValue;
            var newIsGradiometer = myClass.IsGradiometer;
            myClass.OnIsGradiometerChanged(oldIsGradiometer, newIsGradiometer);
        }


        protected virtual void OnIsGradiometerChanged(
            bool oldIsGradiometer, bool newIsGradiometer)
        {
        }

        #endregion

        #region Dependency property MainReadingUnits : string

        /// <summary>
        /// Defaults to "nT" until BindToMag finds a main series and copies its units.
        /// </summary>
        public static readonly DependencyProperty MainReadingUnitsProperty = DependencyProperty.Register(
            name: nameof(MainReadingUnits), propertyType: typeof(string), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: "nT"
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMainReadingUnitsChanged
            )
        );

        public string MainReadingUnits
        {
            get => (string)GetValue(MainReadingUnitsProperty);
            set => SetValue(MainReadingUnitsProperty, value);
        }

        private static void OnMainReadingUnitsChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldMainReadingUnits = (string)e.OldValue;
            var newMainReadingUnits = myClass.MainReadingUnits;
            myClass.OnMainReadingUnitsChanged(oldMainReadingUnits, newMainReadingUnits);
        }

        protected virtual void OnMainReadingUnitsChanged(
            string oldMainReadingUnits, string newMainReadingUnits)
        {
        }

        #endregion

        #region Dependency property MainReadingValue : string

        /// <summary>
        /// Formatted value of the latest reading for the main series; empty until the first reading
        /// arrives while a main series exists.
        /// </summary>
        public static readonly DependencyProperty MainReadingValueProperty = DependencyProperty.Register(
            name: nameof(MainReadingValue), propertyType: typeof(string), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: ""
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMainReadingValueChanged
            )
        );

        public string MainReadingValue
        {
            get => (string)GetValue(MainReadingValueProperty);
            set => SetValue(MainReadingValueProperty, value);
        }

        private static void OnMainReadingValueChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldMainReadingValue = (string)e.OldValue;
            var newMainReadingValue = myClass.MainReadingValue;
            myClass.OnMainReadingValueChanged(oldMainReadingValue, newMainReadingValue);
        }

        protected virtual void OnMainReadingValueChanged(
            string oldMainReadingValue, string newMainReadingValue)
        {
        }

        #endregion

        #region Dependency property WorstSignalStrength : int

        /// <summary>
        /// Lowest SignalStrength among the mag entries of the last reading that had any; 1000
        /// before the first such reading.
        /// </summary>
        public static readonly DependencyProperty WorstSignalStrengthProperty = DependencyProperty.Register(
            name: nameof(WorstSignalStrength), propertyType: typeof(int), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 1000
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnWorstSignalStrengthChanged
            )
        );

        public int WorstSignalStrength
        {
            get => (int)GetValue(WorstSignalStrengthProperty);
            set => SetValue(WorstSignalStrengthProperty, value);
        }

        private static void OnWorstSignalStrengthChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldWorstSignalStrength = (int)e.OldValue;
            var newWorstSignalStrength = myClass.WorstSignalStrength;
            myClass.OnWorstSignalStrengthChanged(oldWorstSignalStrength, newWorstSignalStrength);
        }

        protected virtual void OnWorstSignalStrengthChanged(int oldWorstSignalStrength, int newWorstSignalStrength)
        {
        }

        #endregion

        #region Dependency property WorstLeakSensor : int

        /// <summary>
        /// Leak sensor value of the last reading that had mag entries; 1000 before that.
        /// </summary>
        public static readonly DependencyProperty WorstLeakSensorProperty = DependencyProperty.Register(
            name: nameof(WorstLeakSensor), propertyType: typeof(int), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 1000
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnWorstLeakSensorChanged
            )
        );

        public int WorstLeakSensor
        {
            get => (int)GetValue(WorstLeakSensorProperty);
            set => SetValue(WorstLeakSensorProperty, value);
        }

        private static void OnWorstLeakSensorChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldWorstLeakSensor = (int)e.OldValue;
            var newWorstLeakSensor = myClass.WorstLeakSensor;
            myClass.OnWorstLeakSensorChanged(oldWorstLeakSensor, newWorstLeakSensor);
        }

        protected virtual void OnWorstLeakSensorChanged(int oldWorstLeakSensor, int newWorstLeakSensor)
        {
        }

        #endregion

        #region Dependency property AnyGradientCondition : bool

        /// <summary>
        /// True when any mag entry of the last reading with entries reported a gradient condition;
        /// false before the first such reading.
        /// </summary>
        public static readonly DependencyProperty AnyGradientConditionProperty = DependencyProperty.Register(
            name: nameof(AnyGradientCondition), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnAnyGradientConditionChanged
            )
        );

        public bool AnyGradientCondition
        {
            get => ((bool)GetValue(AnyGradientConditionProperty));
            set => SetValue(AnyGradientConditionProperty, value);
        }

        private static void OnAnyGradientConditionChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldAnyGradientCondition = (bool)e.OldValue;
            var newAnyGradientCondition = myClass.AnyGradientCondition;
            myClass.OnAnyGradientConditionChanged(oldAnyGradientCondition, newAnyGradientCondition);
        }

        protected virtual void OnAnyGradientConditionChanged(
            bool oldAnyGradientCondition, bool newAnyGradientCondition)
        {
        }

        #endregion

        #region Dependency property MainDisplayName : string

        /// <summary>
        /// Series display name plus " Gradient" or " Field", built in BindToMag; empty until a main
        /// series is found.
        /// </summary>
        public static readonly DependencyProperty MainDisplayNameProperty = DependencyProperty.Register(
            name: nameof(MainDisplayName), propertyType: typeof(string), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: ""
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMainDisplayNameChanged
            )
        );

        public string MainDisplayName
        {
            get => ((string)GetValue(MainDisplayNameProperty));
            set => SetValue(MainDisplayNameProperty, value);
        }

        private static void OnMainDisplayNameChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldMainDisplayName = (string)e.OldValue;
            var newMainDisplayName = myClass.MainDisplayName;
            myClass.OnMainDisplayNameChanged(oldMainDisplayName, newMainDisplayName);
        }

        protected virtual void OnMainDisplayNameChanged(
string oldMainDisplayName, string newMainDisplayName)
        {
        }

        #endregion
        #region Dependency property MainFullScale : double

        /// <summary>
        /// One-way bound from the view selection model's MainFullScale; 0 until the binding
        /// resolves, or when it falls back.
        /// </summary>
        public static readonly DependencyProperty MainFullScaleProperty = DependencyProperty.Register(
            name: nameof(MainFullScale), propertyType: typeof(double), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 0D
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMainFullScaleChanged
            )
        );

        public double MainFullScale
        {
            get => ((double)GetValue(MainFullScaleProperty));
            set => SetValue(MainFullScaleProperty, value);
        }

        private static void OnMainFullScaleChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldMainFullScale = (double)e.OldValue;
            var newMainFullScale = myClass.MainFullScale;
            myClass.OnMainFullScaleChanged(oldMainFullScale, newMainFullScale);
        }

        protected virtual void OnMainFullScaleChanged(
            double oldMainFullScale, double newMainFullScale)
        {
        }
        #endregion

        #region Dependency property HasVectorMag : bool

        /// <summary>
        /// Copied from Structure.HasVectorMag in BindToMag; the hook is empty.
        /// </summary>
        public static readonly DependencyProperty HasVectorMagProperty = DependencyProperty.Register(
            name: nameof(HasVectorMag), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnHasVectorMagChanged
            )
        );

        public bool HasVectorMag
        {
            get => (bool)GetValue(HasVectorMagProperty);
            set => SetValue(HasVectorMagProperty, value);
        }

        private static void OnHasVectorMagChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldHasVectorMag = (bool)e.OldValue;
            var newHasVectorMag = myClass.HasVectorMag;
            myClass.OnHasVectorMagChanged(oldHasVectorMag, newHasVectorMag);
        }

        protected virtual void OnHasVectorMagChanged(
            bool oldHasVectorMag, bool newHasVectorMag)
        {
        }

        #endregion

        #region Dependency property HasPressureSensor : bool

        /// <summary>
        /// Defaults to true, while HasAltimeter defaults to false. BindToMag replaces both with
        /// whether the structure has an enabled sensor of that type.
        /// </summary>
        public static readonly DependencyProperty HasPressureSensorProperty = DependencyProperty.Register(
            name: nameof(HasPressureSensor), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: true
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnHasPressureSensorChanged
            )
        );

        /// <summary>
        /// Note interpretation when unpowered altimeters are supported.
        /// </summary>
        public bool HasPressureSensor
        {
            get => (bool)GetValue(HasPressureSensorProperty);
            set => SetValue(HasPressureSensorProperty, value);
        }

        private static void OnHasPressureSensorChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldHasPressureSensor = (bool)e.OldValue;
            var newHasPressureSensor = myClass.HasPressureSensor;
            myClass.OnHasPressureSensorChanged(oldHasPressureSensor, newHasPressureSensor);
        }

        protected virtual void OnHasPressureSensorChanged(
            bool oldHasPressureSensor, bool newHasPressureSensor)
        {
        }

        #endregion

        #region Dependency property HasAltimeter : bool

        public static readonly DependencyProperty HasAltimeterProperty = DependencyProperty.Register(
            name: nameof(HasAltimeter), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnHasAltimeterChanged
            )
        );

        /// <summary>
        /// Note interpretation when unpowered altimeters are supported.
        /// </summary>
        public bool HasAltimeter
        {
            get => (bool)GetValue(HasAltimeterProperty);
            set => SetValue(HasAltimeterProperty, value);
        }

        private static void OnHasAltimeterChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldHasAltimeter = (bool)e.OldValue;
            var newHasAltimeter = myClass.HasAltimeter;
            myClass.OnHasAltimeterChanged(oldHasAltimeter, newHasAltimeter);
        }

        protected virtual void OnHasAltimeterChanged(
            bool oldMagHasAltimeter, bool newMagHasAltimeter)
        {
        }

        #endregion

        #region Dependency property HasSensorChoices : bool

        public static readonly DependencyProperty HasSensorChoicesProperty = DependencyProperty.Register(
            name: nameof(HasSensorChoices), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: false
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnMagHasSensorChoicesChanged
            )
        );

        /// <summary>
        /// Set true when there is more than one depth sensor or altimeter across all the slots of the structure.
        /// </summary>
        public bool HasSensorChoices
        {
            get => (bool)GetValue(HasSensorChoicesProperty);
            set => SetValue(HasSensorChoicesProperty, value);
        }

        private static void OnMagHasSensorChoicesChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldMagHasSensorChoices = (bool)e.OldValue;
            var newMagHasSensorChoices = myClass.HasSensorChoices;
            myClass.OnMagHasSensorChoicesChanged(
                oldMagHasSensorChoices, newMagHasSensorChoices);
        }

        protected virtual void OnMagHasSensorChoicesChanged(
            bool oldMagHasSensorChoices, bool newMagHasSensorChoices)
        {
        }

        #endregion

        #region Dependency property ViewSelectionModel : ViewSelectionModel

        /// <summary>
        /// Set in the constructor and used as the binding source in BindToViewSelectionModel.
        /// </summary>
        public static readonly DependencyProperty ViewSelectionModelProperty = DependencyProperty.Register(
            name: nameof(ViewSelectionModel), propertyType: typeof(IViewSelectionModel), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: null
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnViewSelectionModelChanged
            )
        );

        public IViewSelectionModel ViewSelectionModel
        {
            get => ((IViewSelectionModel)GetValue(ViewSelectionModelProperty));
            set => SetValue(ViewSelectionModelProperty, value);
        }

        private static void OnViewSelectionModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagPresenter)d).OnViewSelectionModelChanged(e);
        }

        protected virtual void OnViewSelectionModelChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Dependency property ShowTools : bool

        /// <summary>
        /// Defaults to true; nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty ShowToolsProperty = DependencyProperty.Register(
            name: nameof(ShowTools), propertyType: typeof(bool), ownerType: typeof(MagPresenter),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: true
                , flags: FrameworkPropertyMetadataOptions.None
                , propertyChangedCallback: OnShowToolsChanged
            )
        );

        public bool ShowTools
        {
            get => ((bool)GetValue(ShowToolsProperty));
            set => SetValue(ShowToolsProperty, value);
        }


        private static void OnShowToolsChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var myClass = (MagPresenter)d;
            var oldShowTools = (bool)e.OldValue;
            var newShowTools = myClass.ShowTools;
            myClass.OnShowToolsChanged(oldShowTools, newShowTools);
        }

        protected virtual void OnShowToolsChanged(
            bool oldShowTools, bool newShowTools)
        {
        }

        #endregion

        #region Dependency property IsMagArray : bool

        /// <summary>
        /// Registered without a change callback; BindToMag sets it true only for the PodArray mag
        /// type.
        /// </summary>
        public static readonly DependencyProperty IsMagArrayProperty = DependencyProperty.Register(
            nameof(IsMagArray), typeof(bool), typeof(MagPresenter),
            new PropertyMetadata(false));


        public bool IsMagArray
        {
            get => (bool)GetValue(IsMagArrayProperty);
            set => SetValue(IsMagArrayProperty, value);
        }

        #endregion
    }
}
