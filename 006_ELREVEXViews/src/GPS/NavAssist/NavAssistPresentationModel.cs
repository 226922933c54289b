/*
 * Presentation model for the navigation assist view that turns live Mag and GPS data into bindable
 * values. The constructor attaches itself to the view, loads and selects guide lines, seeds the
 * depth and altitude warning brushes from the Mag's current values, computes the sensor flags, and
 * only then subscribes to events. Mag readings and setting changes recolor the warning brushes
 * against thresholds held by ViewSelectionModel. GPS readings recompute the cross-track error
 * against the selected guide line, and guide line events keep the view's list and selection
 * current. Results are exposed as dependency properties, each with an overridable change hook.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.MagArray;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Events;

namespace ELREVEX.Views.GPS.NavAssist
{
    public class NavAssistPresentationModel : DependencyObject, INavAssistPresentationModel
    {
        #region Constructors

        public NavAssistPresentationModel(IEventAggregator eventAggregator, IMag mag, IGPS gps, IGuideLine guideLine, IViewSelectionModel viewSelectionModel, INavAssistView view)
        {
            EventAggregator = eventAggregator;
            Mag = mag;
            Gps = gps;
            GuideLine = guideLine;
            ViewSelectionModel = viewSelectionModel;
            View = view;
            // Assigned before the view calls below, so the view already has its model when they
            // run.
            View.Model = this;


            View.UpdateGuideLines();
            // The list is refreshed before the selection is applied, the same order
            // OnGuideLineLoaded uses.
            View.SelectGuideLine(ViewSelectionModel.SelectedGuideLine);

            /* Seed with a reading. until mag reading update arrive */
            SetWarningBrushes(Mag.Depth, Mag.Altitude);

            SetHasSensorChoices();

            // Subscribing last keeps event handlers from running against state the constructor has
            // not yet set.
            SubscribeToEvents();
        }

        private void SetHasSensorChoices()
        {
            // True when there is more than one pressure sensor or more than one altimeter. For
            // example, 2 pressure sensors and 1 altimeter give true, while 1 and 1 give false. The
            // next two lines fall back to false when Mag or its Structure is null.
            HasSensorChoices = Mag.Structure.SensorList.Count(s => s.Type == SensorType.Pressure) > 1 || Mag.Structure.SensorList.Count(s => s.Type == SensorType.Altimeter) > 1;
            HasDepth = Mag?.Structure?.Has(SensorType.Pressure) ?? false;
            HasAltimeter = Mag?.Structure?.Has(SensorType.Altimeter) ?? false;
        }

        private void Mag_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to Structure reruns the sensor checks; every other Mag property change
            // is ignored here.
            if (e.PropertyName == nameof(Mag.Structure))
            {
                SetHasSensorChoices();
            }
        }


        #endregion

        #region Properties

        public IEventAggregator EventAggregator { get; }

        public IMag Mag { get; }
        public IGPS Gps { get; }
        public IGuideLine GuideLine { get; }

        public IViewSelectionModel ViewSelectionModel { get; }

        #endregion

        #region Fields

        /// <summary>
        /// The brushes returned by GetBrushState are these same instances. A reading that stays in
        /// the same zone therefore sets an identical value, and no change callback fires.
        /// </summary>
        private Brush goodBrush = Brushes.Transparent;
        private Brush mediumBrush = Brushes.Yellow;
        private Brush badBrush = Brushes.Red;

        #endregion

        #region Visual Members (MVVM View)

        #region Properties

        public INavAssistView View { get; set; }

        #endregion

        #endregion

        #region Event Handlers

        private void SubscribeToEvents()
        {
            Mag.PropertyChanged += Mag_PropertyChanged;
            // UIThread dispatch matters because these handlers set dependency properties, which
            // can only be written on the thread that owns this DependencyObject.
            _ = EventAggregator.GetEvent<NodeListChangedEvent>().Subscribe(OnNodeListChanged, ThreadOption.UIThread);
            _ = EventAggregator.GetEvent<GPSDataReceivedEvent>()
                .Subscribe(OnGpsReadingReceived, ThreadOption.UIThread);
            _ = EventAggregator.GetEvent<MagReadingReceivedEvent>()
                .Subscribe(OnMagReadingReceived, ThreadOption.UIThread);
            _ = EventAggregator.GetEvent<GuideLineLoadedEvent>()
                .Subscribe(OnGuideLineLoaded, ThreadOption.UIThread);
            _ = EventAggregator.GetEvent<GuideLineSelectedEvent>()
                .Subscribe(OnGuideLineSelected, ThreadOption.UIThread);
            _ = EventAggregator.GetEvent<AppSettingChangedEvent>()
                .Subscribe(OnAppSettingChanged, ThreadOption.UIThread);
        }

        /// <summary>
        /// A changed node list may change which sensors exist, so the sensor flags are recomputed.
        /// </summary>
        private void OnNodeListChanged()
        {
            SetHasSensorChoices();
        }

        /// <summary>
        /// The event args are not used. The brushes are recomputed from the Mag's current depth and
        /// altitude, which re-reads the thresholds from ViewSelectionModel without waiting for a
        /// new reading.
        /// </summary>
        private void OnAppSettingChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            SetWarningBrushes(Mag.Depth, Mag.Altitude);
        }
            
        
        /// <summary>
        /// Only the view is told. ViewSelectionModel is not changed here, and the cross-track error
        /// is not recomputed until the next GPS event.
        /// </summary>
        private void OnGuideLineSelected(GuideLineVO guideLine)
        {
            View.SelectGuideLine(guideLine);
        }
        
        private void OnGuideLineLoaded(int obj)
        {
            View.UpdateGuideLines();

            // The selection is kept if a line with the same Id is still loaded. Otherwise it falls
            // back to the first loaded line, or null when none are loaded. For example, if the
            // selected Id 7 is missing from lines with Ids 3 and 5, the selection becomes the line
            // with Id 3.
            if (ViewSelectionModel.SelectedGuideLine == null ||
                !GuideLine.GuideLines.Any(gl => gl.Id == ViewSelectionModel.SelectedGuideLine.Id))
            {
                ViewSelectionModel.SelectedGuideLine = GuideLine.GuideLines.FirstOrDefault();
            }

            View.SelectGuideLine(ViewSelectionModel.SelectedGuideLine);
        }

        private void OnGpsReadingReceived(GPSDataEventArgs args)
        {
            UpdateCrossTrackError();
        }

        /// <summary>
        /// Uses the values carried by the reading, unlike the constructor and OnAppSettingChanged,
        /// which read the Mag's properties.
        /// </summary>
        private void OnMagReadingReceived(MagDataEventArgs args)
        {
            SetWarningBrushes(args.MagReading.Depth, args.MagReading.Altitude);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Depth and altitude are each compared against their own good and bad threshold pair. The
        /// thresholds are read from ViewSelectionModel on every call.
        /// </summary>
        private void SetWarningBrushes(double depth, double altitude)
        {
            DepthWarningBrush = GetBrushState(depth,
                ViewSelectionModel.DepthGoodThreshold,
                ViewSelectionModel.DepthBadThreshold);
            AltitudeWarningBrush = GetBrushState(altitude,
                ViewSelectionModel.AltitudeGoodThreshold,
                ViewSelectionModel.AltitudeBadThreshold);
        }

        /// <summary>
        /// GetVerticalZone decides the zone. Bad maps to red and Marginal to yellow, while Good and
        /// any other zone map to the transparent brush, so an unrecognized zone shows no warning.
        /// </summary>
        private Brush GetBrushState(double newValue, double goodThreshold, double badThreshold)
        {
            var state = newValue.GetVerticalZone(goodThreshold, badThreshold);

            switch (state)
            {
                case DoubleExtensions.VerticalZone.Bad: return badBrush;
                case DoubleExtensions.VerticalZone.Marginal: return mediumBrush;
                case DoubleExtensions.VerticalZone.Good: return goodBrush;
                default: return goodBrush;
            }
        }

        /// <summary>
        /// Registered with a default of false. Its static callback casts the sender back and passes
        /// the old and new values to the virtual instance hook, a pattern every dependency property
        /// in this class follows.
        /// </summary>
        public static readonly DependencyProperty HasAltimeterProperty =
            DependencyProperty.Register(nameof(HasAltimeter), typeof(bool), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, OnHasAltimeterChanged));

        public bool HasAltimeter
        {
            get { return (bool)GetValue(HasAltimeterProperty); }
            set { SetValue(HasAltimeterProperty, value); }
        }
            
        private static void OnHasAltimeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (bool)e.OldValue;
            var newValue = c.HasAltimeter;
            c.OnHasAltimeterChanged(oldValue, newValue);
        }
            
        /// <summary>
        /// Called when <see cref="HasAltimeter"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldHasAltimeter">The old value of HasAltimeter</param>
        /// <param name="newHasAltimeter">The new value of HasAltimeter</param>
        protected virtual void OnHasAltimeterChanged(bool oldHasAltimeter, bool newHasAltimeter)
        {
        }


        public static readonly DependencyProperty HasDepthProperty =
            DependencyProperty.Register(nameof(HasDepth), typeof(bool), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, OnHasDepthChanged));

        public bool HasDepth
        {
            get { return (bool)GetValue(HasDepthProperty); }
            set { SetValue(HasDepthProperty, value); }
        }
            
        private static void OnHasDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (bool)e.OldValue;
            var newValue = c.HasDepth;
            c.OnHasDepthChanged(oldValue, newValue);
        }
            
        /// <summary>
        /// Called when <see cref="HasDepth"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldHasDepth">The old value of HasDepth</param>
        /// <param name="newHasDepth">The new value of HasDepth</param>
        protected virtual void OnHasDepthChanged(bool oldHasDepth, bool newHasDepth)
        {
        }


        public static readonly DependencyProperty HasSensorChoicesProperty =
            DependencyProperty.Register(nameof(HasSensorChoices), typeof(bool), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, OnHasSensorChoicesChanged));

        public bool HasSensorChoices
        {
            get { return (bool)GetValue(HasSensorChoicesProperty); }
            set { SetValue(HasSensorChoicesProperty, value); }
        }
            
        private static void OnHasSensorChoicesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (bool)e.OldValue;
            var newValue = c.HasSensorChoices;
            c.OnHasSensorChoicesChanged(oldValue, newValue);
        }
            
        /// <summary>
        /// Called when <see cref="HasSensorChoices"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldHasSensorChoices">The old value of HasSensorChoices</param>
        /// <param name="newHasSensorChoices">The new value of HasSensorChoices</param>
        protected virtual void OnHasSensorChoicesChanged(bool oldHasSensorChoices, bool newHasSensorChoices)
        {
        }

        /// <summary>
        /// The cross-track distance is computed by Gps against the selected line's Start and End,
        /// not from the event args. With no line selected, the result is 0.
        /// </summary>
        private void UpdateCrossTrackError()
        {
            var targetLine = ViewSelectionModel.SelectedGuideLine;
            CrossTrackError = targetLine == null ? 0d : Gps.CrossTrackDistance(targetLine.Start, targetLine.End);
        }


        /// <summary>
        /// The default is null until the constructor's first SetWarningBrushes call assigns a
        /// brush.
        /// </summary>
        public static readonly DependencyProperty AltitudeWarningBrushProperty =
            DependencyProperty.Register(nameof(AltitudeWarningBrush), typeof(Brush), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAltitudeWarningBrushChanged));

        public Brush AltitudeWarningBrush
        {
            get { return (Brush)GetValue(AltitudeWarningBrushProperty); }
            set { SetValue(AltitudeWarningBrushProperty, value); }
        }

        private static void OnAltitudeWarningBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (Brush)e.OldValue;
            var newValue = c.AltitudeWarningBrush;
            c.OnAltitudeWarningBrushChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when <see cref="AltitudeWarningBrush"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldAltitudeWarningBrush">The old value of AltitudeWarningBrush</param>
        /// <param name="newAltitudeWarningBrush">The new value of AltitudeWarningBrush</param>
        protected virtual void OnAltitudeWarningBrushChanged(Brush oldAltitudeWarningBrush, Brush newAltitudeWarningBrush)
        {
        }


        public static readonly DependencyProperty DepthWarningBrushProperty =
            DependencyProperty.Register(nameof(DepthWarningBrush), typeof(Brush), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDepthWarningBrushChanged));

        public Brush DepthWarningBrush
        {
            get { return (Brush)GetValue(DepthWarningBrushProperty); }
            set { SetValue(DepthWarningBrushProperty, value); }
        }

        private static void OnDepthWarningBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (Brush)e.OldValue;
            var newValue = c.DepthWarningBrush;
            c.OnDepthWarningBrushChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when <see cref="DepthWarningBrush"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldDepthWarningBrush">The old value of DepthWarningBrush</param>
        /// <param name="newDepthWarningBrush">The new value of DepthWarningBrush</param>
        protected virtual void OnDepthWarningBrushChanged(Brush oldDepthWarningBrush, Brush newDepthWarningBrush)
        {
        }


        /// <summary>
        /// The default of 0 matches the value used when no guide line is selected, so the display
        /// reads the same before the first GPS event and with no selection.
        /// </summary>
        public static readonly DependencyProperty CrossTrackErrorProperty =
            DependencyProperty.Register(nameof(CrossTrackError), typeof(double), typeof(NavAssistPresentationModel), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.None, OnCrossTrackErrorChanged));

        public double CrossTrackError
        {
            get { return (double)GetValue(CrossTrackErrorProperty); }
            set { SetValue(CrossTrackErrorProperty, value); }
        }

        private static void OnCrossTrackErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NavAssistPresentationModel)d;
            var oldValue = (double)e.OldValue;
            var newValue = c.CrossTrackError;
            c.OnCrossTrackErrorChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when <see cref="CrossTrackError"/> changed is invoked to facilitate additional operations.
        /// </summary>
        /// <param name="oldCrossTrackError">The old value of CrossTrackError</param>
        /// <param name="newCrossTrackError">The new value of CrossTrackError</param>
        protected virtual void OnCrossTrackErrorChanged(double oldCrossTrackError, double newCrossTrackError)
        {
        }

        #endregion
    }
}
