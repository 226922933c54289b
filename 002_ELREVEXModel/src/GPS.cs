/*
 * Keeps the boat GPS state in step with incoming readings and works out the towed fish's laid-back
 * position. AddReading compares each reading's time with the accumulator's last entry. A repeated
 * reading only refreshes the displayed properties and, while logging, the stored GGA fields. A new
 * reading restarts the inter-reading timer and updates time and properties. If it is valid, it
 * also moves the layback model, stores the reading, logs it and raises a data event.
 * UpdateProperties must run before SetLaybackPosition, because the layback reads the Latitude,
 * Longitude and Track just written.
 */
using System.Windows;
using System.Collections.Generic;
using Unity;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model
{
    public class GPS : GPSBase, IGPS
    {
        /// <summary>
        /// Only the two layback coordinates register change callbacks. Each static callback
        /// forwards to a virtual instance hook, so subclasses can react without touching the
        /// registration.
        /// </summary>
        public static readonly DependencyProperty LaybackLatitudeProperty = DependencyProperty.Register("LaybackLatitude", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0, OnLaybackLatitudeChanged));
        public static readonly DependencyProperty LaybackLongitudeProperty = DependencyProperty.Register("LaybackLongitude", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0, OnLaybackLongitudeChanged));
        public static readonly DependencyProperty HorizontalDilutionProperty = DependencyProperty.Register("HorizontalDilution", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty AltitudeProperty = DependencyProperty.Register("Altitude", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty AltitudeUnitProperty = DependencyProperty.Register("AltitudeUnit", typeof(string), typeof(GPS), new FrameworkPropertyMetadata("m"));
        public static readonly DependencyProperty GeoidHeightProperty = DependencyProperty.Register("GeoidHeight", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty GeoidHeightUnitProperty = DependencyProperty.Register("GeoidHeightUnit", typeof(string), typeof(GPS), new FrameworkPropertyMetadata("m"));
        public static readonly DependencyProperty LastDGPSUpdateProperty = DependencyProperty.Register("LastDGPSUpdate", typeof(double), typeof(GPS), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty DGPSStationIDProperty = DependencyProperty.Register("DGPSStationID", typeof(string), typeof(GPS), new FrameworkPropertyMetadata(""));

        protected ILayback Layback;

        public GPS(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IGeoCalculator geoCalculator, IDataAccumulatorGPSReading gpsReadings)
            : base(container, eventAggregator, mag, geoCalculator, gpsReadings)
        {
            // The layback model is resolved by the name "Main". It is the only source of the fish
            // position written into readings.
            Layback = container.Resolve<ILayback>("Main");

            InterReadingTimer = new MyStopwatch();

            Name = "Boat GPS ";
        }

        /// <summary>
        /// This receiver counts as the main GPS only when the Mag structure reports no internal GPS
        /// of its own.
        /// </summary>
        public override bool IsMainGps => !Mag.Structure.HasInternalGPS;

        public void AddReading(GPSReadingVO gpsReading)
        {
            // Readings are treated as duplicates by ReadingTime equality alone, even if other
            // fields differ.
            if (gpsReading.ReadingTime == GPSReadings.LastReading.ReadingTime)
            {
                // Same reading as the last time, just update the accumulator
                UpdateProperties(gpsReading);
                // The fish position is copied from the current layback values instead of being
                // recomputed, so the layback model is not advanced for a repeated time.
                gpsReading.FishLatitude = LaybackLatitude;
                gpsReading.FishLongitude = LaybackLongitude;
                // The "as" cast gives null for non-GGA readings, and ChangeLoggedGGAFields returns
                // early on null.
                ChangeLoggedGGAFields(gpsReading as GPSGGAReadingVO); // changes the values only if logging in progress
            }
            else
            {
                // This is a new reading
                InterReadingTimer.Restart();
                // Time and properties are updated even for invalid readings. The displayed values
                // therefore follow the receiver, while only valid readings reach the accumulator.
                UpdateTime(gpsReading);
                UpdateProperties(gpsReading);

                // Mag may occasionally return a reading of zero coordinates (0.0000,0.0000) -in this case not valid position recived
                if (gpsReading.IsValid) 
                {
                    // The layback runs before the reading is stored, so the accumulated and logged
                    // reading already carries its fish coordinates.
                    SetLaybackPosition(ref gpsReading);
                    UpdateLastValidPosition();
                    
                    // We always need a valid position before adding the reading to the accumulator
                    // to avoid GPS dropouts being recorded.
                    GPSReadings.AddReading(gpsReading);

                    //log reading
                    LogReading(gpsReading);

                    RaiseGPSDataEvent(gpsReading, DataAction.Add);
                }
            }
        }

        public double GetInitBearing(List<GPSReadingVO> firstReadings)
        {
            double bearing = 0.0;
            // With 10 readings, the bearing runs from index 0 to index 5, so later points are
            // ignored. With 4 readings, it runs from index 0 to index 3.
            if (firstReadings.Count >= 6)
            {
                bearing = GeoCalculator.Bearing(firstReadings[0].ToGeoPoint(), firstReadings[5].ToGeoPoint());
            }
            else if (firstReadings.Count > 2)
            {
                int last = firstReadings.Count - 1;
                bearing = GeoCalculator.Bearing(firstReadings[0].ToGeoPoint(), firstReadings[last].ToGeoPoint());
            }
            else
            {   // if no other bearing information is available
                // Zero, one or two readings fall back to the current Track instead of a computed
                // bearing.
                bearing = Track;
            }
            // if the NaN error occures set the bearing to zero
            if (double.IsNaN(bearing))
                bearing = 0;
            return bearing;
        }

        public double LaybackLatitude
        {
            get { return (double)GetValue(LaybackLatitudeProperty); }
            set { SetValue(LaybackLatitudeProperty, value); }
        }
        static void OnLaybackLatitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((GPS)d).OnLaybackLatitudeChanged(e);
        protected virtual void OnLaybackLatitudeChanged(DependencyPropertyChangedEventArgs e) { }

        public double LaybackLongitude
        {
            get { return (double)GetValue(LaybackLongitudeProperty); }
            set { SetValue(LaybackLongitudeProperty, value); }
        }
        static void OnLaybackLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((GPS)d).OnLaybackLongitudeChanged(e);
        protected virtual void OnLaybackLongitudeChanged(DependencyPropertyChangedEventArgs e) { }

        #region GENERIC

        public override GeoPlotPoint ToGeoPlotPoint()
        {
            // The plot point pairs the boat position with the layback position for the same
            // reading time.
            return new GeoPlotPoint(ReadingTime, Latitude, Longitude, LaybackLatitude, LaybackLongitude);
        }

        public void ChangeLoggedGGAFields(GPSGGAReadingVO gpsReading)
        {
            // Nothing changes unless a GGA reading arrives while logging is active and its fix
            // quality is not Invalid.
            if (gpsReading == null || !IsLogging || gpsReading.FixQuality == (int)GpsFixQuality.Invalid) { return; }
            // This replaces the most recent accumulator entry with the refreshed reading. The
            // stored GGA metadata is then updated asynchronously and tagged with whether this
            // receiver is the main GPS.
            GPSReadings[GPSReadings.Count - 1] = gpsReading;
            GpsStorage.UpdateGGAMetaDataAsync(gpsReading, isMainGps: IsMainGps);
        }
        #endregion


        private void SetLaybackPosition(ref GPSReadingVO gpsReading)
        {
            // The first valid reading seeds the layback at the boat position and heading. Every
            // later call, including that first one, moves it using the boat position, Track and
            // Mag.Depth.
            if (!Layback.IsInitialized)
                Layback.InitPosition(new GeoPoint(Latitude, Longitude), Track);
            Layback.MoveTo(new GeoPoint(Latitude, Longitude), Track, Mag.Depth);
            // The chained assignment writes the laid-back coordinate into both the dependency
            // property and the reading.
            gpsReading.FishLatitude = LaybackLatitude = Layback.LaidbackPosition.Latitude;
            gpsReading.FishLongitude = LaybackLongitude = Layback.LaidbackPosition.Longitude;
        }

        protected override void UpdateProperties(GPSReadingVO gpsReading)
        {
            base.UpdateProperties(gpsReading);

            // Only GGA readings carry satellite count, dilution, altitude, geoid and DGPS data.
            // For other reading types these properties keep their previous values.
            if (gpsReading is GPSGGAReadingVO gpsggaReading)
            {
                SatelliteCount = gpsggaReading.SatelliteCount;
                HorizontalDilution = gpsggaReading.HorizontalDilution;
                Altitude = gpsggaReading.Altitude;
                AltitudeUnit = gpsggaReading.AltitudeUnit;
                GeoidHeight = gpsggaReading.GeoidHeight;
                GeoidHeightUnit = gpsggaReading.GeoidHeightUnit;
                LastDGPSUpdate = gpsggaReading.LastDGPSUpdate;
                DGPSStationID = gpsggaReading.DGPSStationID;
            }
        }

        public double HorizontalDilution
        {
            get { return (double)GetValue(HorizontalDilutionProperty); }
            set { SetValue(HorizontalDilutionProperty, value); }
        }
        public double Altitude
        {
            get { return (double)GetValue(AltitudeProperty); }
            set { SetValue(AltitudeProperty, value); }
        }
        public string AltitudeUnit
        {
            get { return (string)GetValue(AltitudeUnitProperty); }
            set { SetValue(AltitudeUnitProperty, value); }
        }
        public double GeoidHeight
        {
            get { return (double)GetValue(GeoidHeightProperty); }
            set { SetValue(GeoidHeightProperty, value); }
        }
        public string GeoidHeightUnit
        {
            get { return (string)GetValue(GeoidHeightUnitProperty); }
            set { SetValue(GeoidHeightUnitProperty, value); }
        }
        public double LastDGPSUpdate
        {
            get { return (double)GetValue(LastDGPSUpdateProperty); }
            set { SetValue(LastDGPSUpdateProperty, value); }
        }
        public string DGPSStationID
        {
            get { return (string)GetValue(DGPSStationIDProperty); }
            set { SetValue(DGPSStationIDProperty, value); }
        }
    }
}
