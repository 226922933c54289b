/*
 * Feeds an attitude view with pitch, roll and altitude from a gradiometer. The constructor links
 * model and view both ways, copies the current sampling state and attitude, and subscribes to the
 * sensor's PropertyChanged and to two aggregator events. Each published reading re-resolves the
 * tilt and altimeter slots, then takes pitch, roll and altitude from those slots. When sampling
 * stops, the values become NaN, and a structure change re-resolves the slots. The values are
 * dependency properties the view can bind to, and pitch and roll are also pushed to the view by
 * direct calls.
 */
using System;
using System.Windows;
using Prism.Events;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using System.ComponentModel;
using ELREVEX.Model;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.Views.Attitude
{
    public class AttitudePresentationModel : DependencyObject, IAttitudePresentationModel
    {
        /// <summary>
        /// Defaults to 2. The constructor syncs it with AppSettings, and it is synced again
        /// whenever that setting changes; this class only exposes it for binding.
        /// </summary>
        public static readonly DependencyProperty ReadingsToUseForAttitudeIndicatorProperty =
        DependencyProperty.Register("ReadingsToUseForAttitudeIndicator", typeof(int), typeof(AttitudePresentationModel),
            new FrameworkPropertyMetadata(2, OnReadingsToUseForAttitudeIndicatorChanged));

        public int ReadingsToUseForAttitudeIndicator
        {
            get { return (int)GetValue(ReadingsToUseForAttitudeIndicatorProperty); }
            set { SetValue(ReadingsToUseForAttitudeIndicatorProperty, value); }
        }

        static void OnReadingsToUseForAttitudeIndicatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (AttitudePresentationModel)d;
            var oldReadingsToUseForAttitudeIndicator = (int)e.OldValue;
            var newReadingsToUseForAttitudeIndicator = source.ReadingsToUseForAttitudeIndicator;
            source.OnReadingsToUseForAttitudeIndicatorChanged(oldReadingsToUseForAttitudeIndicator, newReadingsToUseForAttitudeIndicator);
        }

        protected virtual void OnReadingsToUseForAttitudeIndicatorChanged(int oldReadingsToUseForAttitudeIndicator, int newReadingsToUseForAttitudeIndicator)
        {
        }

        private IEventAggregator EventAggregator { get; set; }
        private IUnityContainer Container { get; set; }
        /// <summary>
        /// This holds the injected IMag cast with "as", so it is null when the object is not a
        /// gradiometer.
        /// </summary>
        private IGradiometer Mag { get; set; }

        public AttitudePresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IAttitudeView view, IMag mag)
        {
            this.Container = container;
            this.View = view;
            // The model keeps the view, and the view gets this model as its Model, giving it a
            // DataContext to bind against.
            this.View.Model = this;
            this.Mag = mag as IGradiometer;

            // The current sampling state is copied so the view is correct before the first
            // IsSampling change arrives.
            this.IsSampling = this.Mag.IsSampling;

            ReadingsToUseForAttitudeIndicator = AppSettings.ReadingsToUseForAttitudeIndicator;

            if (Mag != null)
            {
                // The current attitude is pushed straight to the indicator, while the Pitch and
                // Roll properties keep their default of 0 until the first reading.
                this.View.UpdatePitch(Mag.Pitch);
                this.View.UpdateRoll(Mag.Roll);
            }
            this.Mag.PropertyChanged += Mag_PropertyChanged;

            // This initial value only checks that the structure contains a tilt sensor.
            // SetTiltAndAltimeterSlots later recomputes it from whether a main tilt node exists.
            this.HasTiltSensor = Mag.Structure.Has(SensorType.Tilt);

            EventAggregator = eventAggregator;
            // Each published reading runs OnMagReadingReceived, and each setting change runs
            // OnAppSettingChanged.
            this.EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived);
            this.EventAggregator.GetEvent<AppSettingChangedEvent>().Subscribe(OnAppSettingChanged);
        }

        /// <summary>
        /// The view is shown only when it is a Window; any other view implementation is left as it
        /// is.
        /// </summary>
        public void Show()
        {
            if (this.View != null)
            {
                if (this.View is Window window)
                {
                    window.Show();
                }
            }
        }

        public IAttitudeView View { get; set; }

        public bool IsSampling
        {
            get { return (bool)GetValue(IsSamplingProperty); }
            set { SetValue(IsSamplingProperty, value); }
        }
        /// <summary>
        /// Defaults to false; the constructor replaces it with the sensor's state.
        /// </summary>
        public static readonly DependencyProperty IsSamplingProperty =
            DependencyProperty.Register("IsSampling", typeof(bool), typeof(AttitudePresentationModel),
            new PropertyMetadata(false));

        public int TiltSlotId
        {
            get { return (int)GetValue(TiltSlotIdProperty); }
            set { SetValue(TiltSlotIdProperty, value); }
        }
        /// <summary>
        /// SlotId.None is the "no slot" value until SetTiltAndAltimeterSlots assigns a real slot.
        /// </summary>
        public static readonly DependencyProperty TiltSlotIdProperty =
            DependencyProperty.Register("TiltSlotId", typeof(int), typeof(AttitudePresentationModel),
            new PropertyMetadata(SlotId.None));

        public double Roll
        {
            get { return (double)GetValue(RollProperty); }
            set { SetValue(RollProperty, value); }
        }

        public static readonly DependencyProperty RollProperty =
        DependencyProperty.Register("Roll", typeof(double), typeof(AttitudePresentationModel),
            new FrameworkPropertyMetadata(0.0, OnRollChanged));

        static void OnRollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AttitudePresentationModel)d).OnRollChanged(e);
        }

        protected virtual void OnRollChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public double Pitch
        {
            get { return (double)GetValue(PitchProperty); }
            set { SetValue(PitchProperty, value); }
        }

        public static readonly DependencyProperty PitchProperty =
        DependencyProperty.Register("Pitch", typeof(double), typeof(AttitudePresentationModel),
            new FrameworkPropertyMetadata(0.0, OnPitchChanged));

        static void OnPitchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AttitudePresentationModel)d).OnPitchChanged(e);
        }

        protected virtual void OnPitchChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public int AltitudeSlotId
        {
            get { return (int)GetValue(AltitudeSlotIdProperty); }
            set { SetValue(AltitudeSlotIdProperty, value); }
        }
        public static readonly DependencyProperty AltitudeSlotIdProperty =
            DependencyProperty.Register("AltitudeSlotId", typeof(int), typeof(AttitudePresentationModel),
            new PropertyMetadata(SlotId.None));


        public double Altitude
        {
            get { return (double)GetValue(AltitudeProperty); }
            set { SetValue(AltitudeProperty, value); }
        }

        public static readonly DependencyProperty AltitudeProperty =
        DependencyProperty.Register("Altitude", typeof(double), typeof(AttitudePresentationModel),
            new FrameworkPropertyMetadata(0.0, OnAltitudeChanged));

        static void OnAltitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (AttitudePresentationModel)d;
            var oldAltitude = (double)e.OldValue;
            var newAltitude = source.Altitude;
            source.OnAltitudeChanged(oldAltitude, newAltitude);
        }

        protected virtual void OnAltitudeChanged(double oldAltitude, double newAltitude)
        {
        }

        /// <summary>
        /// Only the attitude reading count is handled, and all other setting names are ignored. The
        /// new value is read from AppSettings, because the event args carry only the property name.
        /// </summary>
        private void OnAppSettingChanged(PropertyChangedEventArgs evArgs)
        {
            if (evArgs.PropertyName == nameof(AppSettings.ReadingsToUseForAttitudeIndicator))
            {
                ReadingsToUseForAttitudeIndicator = AppSettings.ReadingsToUseForAttitudeIndicator;
            }
        }


        /// <summary>
        /// Decides which slots supply tilt and altitude. This runs on every handled reading and on
        /// every structure change.
        /// </summary>
        private void SetTiltAndAltimeterSlots()
        {
            Node tiltSensorNode = this.Mag.GetMainTiltSensorNode();
            // A missing main tilt node maps to SlotId.None, which also clears HasTiltSensor.
            TiltSlotId = tiltSensorNode?.SlotId ?? SlotId.None;
            HasTiltSensor = TiltSlotId != SlotId.None;

            // The altimeter slot is taken from the gradiometer as it is, with no fallback.
            AltitudeSlotId = this.Mag.MainAltimeterSlotId;
        }

        void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When sampling stops, the bound values become NaN so no stale reading is shown. The
            // indicator is not called here, so it keeps its last drawn angles.
            if (e.PropertyName == nameof(IMag.IsSampling))
            {
                IsSampling = this.Mag.IsSampling;
                if (!IsSampling)
                {
                    Roll = double.NaN;
                    Pitch = double.NaN;
                    Altitude = double.NaN;
                }
            }

            // This check is separate from the one above, so a single notification is only ever
            // matched by one of the two names.
            if (e.PropertyName == nameof(IMag.Structure))
            {
                SetTiltAndAltimeterSlots();
            }
        }


        /// <summary>
        /// Runs for every reading published on the event aggregator; returns early when there is no
        /// gradiometer, or no mag or tilt sensor is enabled.
        /// </summary>
        private void OnMagReadingReceived(MagDataEventArgs args)
        {
            if (Mag == null)
                return;

            // only atms and boms are present if we should arrive here:
            // No atms or boms - no need to update display
            if (!(Mag.Structure.HasEnabled(SensorType.Mag) ||
                  Mag.Structure.HasEnabled(SensorType.Tilt)))
            {
                return;
            }

            // Re-resolving the slots before every read means a changed main sensor takes effect
            // from the very next reading.
            SetTiltAndAltimeterSlots();

            TiltSensorReadingVO tiltReading = args.MagReading.GetTilt(TiltSlotId);
            Pitch = tiltReading.Pitch;
            Roll = tiltReading.Roll;
            // Pitch and Roll are set both as bindable properties and as direct calls to the view,
            // which drive the indicator control.
            View.UpdatePitch(Pitch);
            View.UpdateRoll(Roll);

            // Altitude reaches the view only through the bound property; no direct view call is
            // made for it.
            AltimeterReadingVO altReading = args.MagReading.GetAltimeter(AltitudeSlotId);
            Altitude = altReading.Altitude;
        }


        public bool HasTiltSensor
        {
            get { return (bool)GetValue(HasTiltSensorProperty); }
            set { SetValue(HasTiltSensorProperty, value); }
        }

        /// <summary>
        /// Defaults to true until the constructor sets it from the sensor structure.
        /// </summary>
        public static readonly DependencyProperty HasTiltSensorProperty =
        DependencyProperty.Register("HasTiltSensor", typeof(bool), typeof(AttitudePresentationModel),
            new FrameworkPropertyMetadata(true, OnHasTiltSensorChanged));

        static void OnHasTiltSensorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AttitudePresentationModel)d).OnHasTiltSensorChanged(e);
        }

        protected virtual void OnHasTiltSensorChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
