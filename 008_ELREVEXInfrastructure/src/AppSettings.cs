/*
 * Holds the application's tunable settings as static fields behind static properties whose setters
 * store the value, persist it through Utils.SaveAppSetting under a dotted key, and publish a
 * change through the Prism event aggregator. Most setters publish AppSettingChangedEvent carrying
 * the property name, while the six sensor threshold setters publish SensorThresholdChangedEvent
 * with the good and bad pair for one series. Load reloads UserSettings and then assigns every
 * property except CurrentVersion from its stored string or a default, so loading writes each
 * setting back and raises one event per property. EventAggregator must be assigned before Load or
 * any setter runs, because both notify helpers dereference it without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.Properties;
using Prism.Events;

namespace ELREVEX.Infrastructure
{
    public class AppSettings
    {
        /// <summary>
        /// Null until assigned; every setter in this class publishes through it.
        /// </summary>
        public static IEventAggregator EventAggregator;
        /// <summary>
        /// Starts as the entry assembly's version, or null when there is no entry assembly; Load
        /// does not read it from settings.
        /// </summary>
        static Version _currentVersion = Assembly.GetEntryAssembly()?.GetName().Version;
        static TimeSpan _readingTimeAheadThreshold;
        static TimeSpan _readingTimeBehindThreshold;
        static bool _repeatReadingsOnly;
        static bool _isPositionWantedOnRepeater;

        static bool _isDrawAllGuideLabelsEnabled;

        static bool _autoHideMagProfileHorizontalSlider;


        static int _readingsToUseToCalculateBoatHeading;
        static int _readingsToUseToRotateMap;
        static int _readingsToUseForAttitudeIndicator;
        static int _acceptableMillisecondsBetweenChars;
        static int _TurnRfOffDelay,_CheckRfResponseTimeOut;
        static double _sensorThresholdDepthGood;
        static double _sensorThresholdDepthBad;
        static double _sensorThresholdBottomGood;
        static double _sensorThresholdBottomBad;
        static double _sensorThresholdAltitudeGood;
        static double _sensorThresholdAltitudeBad;
        static string _simulatorSampleFilePath;
        static GeoPoint _gpsStartLocation;
        static double _gpsSimulatorSampleRate;
        /// <summary>
        /// These initial values match the Load defaults, so the surface-plot settings hold usable
        /// numbers before Load runs.
        /// </summary>
        static double _surfacePlotSmoothingFactor = 2.0;
        static double _surfacePlotSmoothingTension = 0.25;
        static double _surfacePlotOverrelaxationFactor = 1.4;
        static int _surfacePlotTaperMargin = 21;

        public static TimeSpan ReadingTimeAheadThreshold
        {
            get => _readingTimeAheadThreshold;
            set
            {
                _readingTimeAheadThreshold = value;
                NotifyPropertyChanged(nameof(ReadingTimeAheadThreshold));
                // TimeSpan.ToString gives the constant format, e.g. "00:00:05", which
                // TimeSpan.Parse in Load reads back.
                Utils.SaveAppSetting("Mag.ReadingTimeAheadThreshold", value.ToString());
            }
        }

        public static TimeSpan ReadingTimeBehindThreshold
        {
            get => _readingTimeBehindThreshold;
            set
            {
                _readingTimeBehindThreshold = value;
                NotifyPropertyChanged(nameof(ReadingTimeBehindThreshold));
                Utils.SaveAppSetting("Mag.ReadingTimeBehindThreshold", value.ToString());
            }
        }

        public static bool RepeatReadingsOnly
        {
            get => _repeatReadingsOnly;
            set
            {
                _repeatReadingsOnly = value;
                NotifyPropertyChanged(nameof(RepeatReadingsOnly));
                // Booleans are saved as "True" or "False"; Load lowercases the string before
                // comparing with "true".
                Utils.SaveAppSetting("Repeater.RepeatReadingsOnly", value.ToString());
            }
        }

        public static bool IsPositionWantedOnRepeater
        {
            get => _isPositionWantedOnRepeater;
            set
            {
                _isPositionWantedOnRepeater = value;
                NotifyPropertyChanged(nameof(IsPositionWantedOnRepeater));
                Utils.SaveAppSetting("Repeater.IsPositionWanted", value.ToString());
            }
        }

        public static bool IsDrawAllGuideLabelsEnabled
        {
            get => _isDrawAllGuideLabelsEnabled;
            set
            {
                _isDrawAllGuideLabelsEnabled = value;
                NotifyPropertyChanged(nameof(IsDrawAllGuideLabelsEnabled));
                Utils.SaveAppSetting("GeoPlot.DrawGuideLineLabels", value.ToString());
            }
        }

        public static bool AutoHideMagProfileHorizontalSlider
        {
            get => _autoHideMagProfileHorizontalSlider;
            set
            {
                _autoHideMagProfileHorizontalSlider = value;
                NotifyPropertyChanged(nameof(AutoHideMagProfileHorizontalSlider));
                Utils.SaveAppSetting("MagPlot.AutoHideHorizontalSlider", value.ToString());
            }
        }

        public static int ReadingsToUseToCalculateBoatHeading
        {
            get => _readingsToUseToCalculateBoatHeading;
            set
            {
                // The clamp keeps the getter non-negative, but the saved string is the value as
                // given, so -3 is stored as "-3" and clamped again to 0 on the next Load.
                _readingsToUseToCalculateBoatHeading = Math.Max(0, value);
                NotifyPropertyChanged(nameof(ReadingsToUseToCalculateBoatHeading));
                Utils.SaveAppSetting("GPS.ReadingsToUseToCalculateBoatHeading", value.ToString());
            }
        }

        public static int ReadingsToUseToRotateMap
        {
            get => _readingsToUseToRotateMap;
            set
            {
                _readingsToUseToRotateMap = value;
                // Saves before publishing, unlike the setters above, so the stored value is
                // already updated when subscribers are notified.
                Utils.SaveAppSetting("GPS.ReadingsToUseToRotateMap", value.ToString());
                NotifyPropertyChanged(nameof(ReadingsToUseToRotateMap));
            }
        }

        public static int ReadingsToUseForAttitudeIndicator
        {
            get => _readingsToUseForAttitudeIndicator;
            set
            {
                _readingsToUseForAttitudeIndicator = value;
                Utils.SaveAppSetting("Attitude.Smoothing", value.ToString());
                NotifyPropertyChanged(nameof(ReadingsToUseForAttitudeIndicator));
            }
        }

        public static int AcceptableMillisecondsBetweenChars
        {
            get => _acceptableMillisecondsBetweenChars;
            set
            {
                _acceptableMillisecondsBetweenChars = value;
                NotifyPropertyChanged(nameof(AcceptableMillisecondsBetweenChars));
                Utils.SaveAppSetting("Terminal.AcceptableMillisecondsBetweenChars", value.ToString());
            }
        }

        public static int TurnRfOffDelay
        {
            get => _TurnRfOffDelay;
            set
            {
                _TurnRfOffDelay = value;
                NotifyPropertyChanged(nameof(TurnRfOffDelay));
                Utils.SaveAppSetting("Mag.TurnRfOffDelay", value.ToString());
            }
        }

        public static int CheckRfResponseTimeOut
        {
            get => _CheckRfResponseTimeOut;
            set
            {
                _CheckRfResponseTimeOut = value;
                NotifyPropertyChanged(nameof(CheckRfResponseTimeOut));
                Utils.SaveAppSetting("Mag.CheckRfResponseTimeOut", value.ToString());
            }
        }

        public static double SensorThresholdDepthGood
        {
            get => _sensorThresholdDepthGood;
            set
            {
                // Formatted with Utils.AppSettingsCulture so that Load, which parses with the same
                // culture, reads the number back unchanged.
                Utils.SaveAppSetting("SensorThreshold.DepthGood", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdDepthGood = value;
                // Depth thresholds use the SensorType.Pressure name as the series, altitude uses
                // SensorType.Altimeter, and bottom uses the literal "Bottom"; each event carries
                // the new value together with the current partner value.
                NotifyThresholdChanged(SensorType.Pressure.ToString(), value, SensorThresholdDepthBad);
            }
        }

        public static double SensorThresholdDepthBad
        {
            get => _sensorThresholdDepthBad;
            set
            {
                Utils.SaveAppSetting("SensorThreshold.DepthBad", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdDepthBad = value;
                NotifyThresholdChanged(SensorType.Pressure.ToString(), SensorThresholdDepthGood, value);
            }
        }

        public static double SensorThresholdBottomGood
        {
            get => _sensorThresholdBottomGood;
            set
            {
                Utils.SaveAppSetting("SensorThreshold.BottomGood", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdBottomGood = value;
                // Reads both backing fields after the assignment, so the event holds the new good
                // value and the current bad value.
                NotifyThresholdChanged("Bottom", _sensorThresholdBottomGood, _sensorThresholdBottomBad);
            }
        }

        public static double SensorThresholdBottomBad
        {
            get => _sensorThresholdBottomBad;
            set
            {
                Utils.SaveAppSetting("SensorThreshold.BottomBad", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdBottomBad = value;
                NotifyThresholdChanged("Bottom", _sensorThresholdBottomGood, _sensorThresholdBottomBad);
            }
        }

        public static double SensorThresholdAltitudeGood
        {
            get => _sensorThresholdAltitudeGood;
            set
            {
                Utils.SaveAppSetting("SensorThreshold.AltitudeGood", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdAltitudeGood = value;
                NotifyThresholdChanged(SensorType.Altimeter.ToString(), _sensorThresholdAltitudeGood, _sensorThresholdAltitudeBad);
            }
        }

        public static double SensorThresholdAltitudeBad
        {
            get => _sensorThresholdAltitudeBad;
            set
            {
                Utils.SaveAppSetting("SensorThreshold.AltitudeBad", value.ToString(Utils.AppSettingsCulture));
                _sensorThresholdAltitudeBad = value;
                NotifyThresholdChanged(SensorType.Altimeter.ToString(), SensorThresholdAltitudeGood, value);
            }
        }

        public static string SimulatorSampleFilePath
        {
            get => _simulatorSampleFilePath;
            set
            {
                _simulatorSampleFilePath = value;
                Utils.SaveAppSetting("SurveyFilePath", value);
                NotifyPropertyChanged(nameof(SimulatorSampleFilePath));
            }
        }

        public static Version CurrentVersion
        {
            get => _currentVersion;
            set
            {
                _currentVersion = value;
                // Saved under "PublishVersion", a key Load never reads back.
                Utils.SaveAppSetting("PublishVersion", value.ToString());
                NotifyPropertyChanged(nameof(CurrentVersion));
            }
        }


        public static GeoPoint GpsStartLocation
        {
            get => _gpsStartLocation;
            set
            {
                _gpsStartLocation = value;
                // Latitude and longitude go to two separate keys but raise a single change event.
                Utils.SaveAppSetting("GPS.Simulator.StartLatitude", value.Latitude.ToString(Utils.AppSettingsCulture));
                Utils.SaveAppSetting("GPS.Simulator.StartLongitude", value.Longitude.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(GpsStartLocation));
            }
        }

        public static double GpsSimulatorSampleRate
        {
            get => _gpsSimulatorSampleRate;
            set
            {
                _gpsSimulatorSampleRate = value;
                Utils.SaveAppSetting("GPS.Simulator.SampleRate", value.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(GpsSimulatorSampleRate));
            }
        }

        public static double SurfacePlotSmoothingFactor
        {
            get => _surfacePlotSmoothingFactor;
            set
            {
                _surfacePlotSmoothingFactor = value;
                Utils.SaveAppSetting("SurfacePlot.SmoothingFactor", value.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(SurfacePlotSmoothingFactor));
            }
        }

        public static double SurfacePlotSmoothingTension
        {
            get => _surfacePlotSmoothingTension;
            set
            {
                _surfacePlotSmoothingTension = value;
                Utils.SaveAppSetting("SurfacePlot.SmoothingTension", value.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(SurfacePlotSmoothingTension));
            }
        }

        public static double SurfacePlotOverrelaxationFactor
        {
            get => _surfacePlotOverrelaxationFactor;
            set
            {
                _surfacePlotOverrelaxationFactor = value;
                Utils.SaveAppSetting("SurfacePlot.OverrelaxationFactor", value.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(SurfacePlotOverrelaxationFactor));
            }
        }

        public static int SurfacePlotTaperMargin
        {
            get => _surfacePlotTaperMargin;
            set
            {
                _surfacePlotTaperMargin = value;
                Utils.SaveAppSetting("SurfacePlot.TaperMargin", value.ToString(Utils.AppSettingsCulture));
                NotifyPropertyChanged(nameof(SurfacePlotTaperMargin));
            }
        }

        /// <summary>
        /// Throws NullReferenceException if EventAggregator has not been assigned.
        /// </summary>
        static void NotifyPropertyChanged(string propName) => 
            EventAggregator.GetEvent<AppSettingChangedEvent>().Publish(new PropertyChangedEventArgs(propName));

        /// <summary>
        /// Sends the good and bad limits of one series together, so a subscriber always receives a
        /// complete pair.
        /// </summary>
        static void NotifyThresholdChanged(string series, double good, double bad)
        {
            EventAggregator.GetEvent<SensorThresholdChangedEvent>().Publish(new ThresholdChangedEventArgs
            {
                Series = series,
                Good = good,
                Bad = bad
            });
        }

        public static void Load()
        {
            // Reloads the user settings first so that the reads below see what is currently
            // persisted.
            UserSettings.Default.Reload();
            // Defaults are 5 seconds ahead and 1 hour behind.
            ReadingTimeAheadThreshold = TimeSpan.Parse(Utils.SafeGetAppSetting("Mag.ReadingTimeAheadThreshold", "00:00:05"));
            ReadingTimeBehindThreshold = TimeSpan.Parse(Utils.SafeGetAppSetting("Mag.ReadingTimeBehindThreshold", "01:00:00"));
            // Any stored spelling of true in any case, e.g. "True", enables the flag; anything
            // else disables it.
            IsDrawAllGuideLabelsEnabled = Utils.SafeGetAppSetting("GeoPlot.DrawGuideLineLabels", "true").ToLower() == "true";
            AutoHideMagProfileHorizontalSlider = Utils.SafeGetAppSetting("MagPlot.AutoHideHorizontalSlider", "false").ToLower() == "true";
            // A malformed stored number makes Convert.ToInt32 throw, and since Load has no catch,
            // the properties after it keep their previous values.
            ReadingsToUseToCalculateBoatHeading = Convert.ToInt32(Utils.SafeGetAppSetting("GPS.ReadingsToUseToCalculateBoatHeading", "4"));
            ReadingsToUseToRotateMap = Convert.ToInt32(Utils.SafeGetAppSetting("GPS.ReadingsToUseToRotateMap", "4"));
            ReadingsToUseForAttitudeIndicator = Convert.ToInt32(Utils.SafeGetAppSetting("Attitude.Smoothing", "2"));
            AcceptableMillisecondsBetweenChars = Convert.ToInt32(Utils.SafeGetAppSetting("Terminal.AcceptableMillisecondsBetweenChars", "110"));
            CheckRfResponseTimeOut = Convert.ToInt32(Utils.SafeGetAppSetting("Mag.CheckRfResponseTimeOut", "750"));
            TurnRfOffDelay = Convert.ToInt32(Utils.SafeGetAppSetting("Mag.TurnRfOffDelay", "750"));
            // Setting DepthGood first publishes a pair whose bad value is still the previous one
            // (0 on a first load); the next line publishes the complete pair.
            SensorThresholdDepthGood = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.DepthGood", "10"), Utils.AppSettingsCulture);
            SensorThresholdDepthBad = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.DepthBad", "10"), Utils.AppSettingsCulture);
            SensorThresholdAltitudeGood = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.AltitudeGood", "10"), Utils.AppSettingsCulture);
            SensorThresholdAltitudeBad = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.AltitudeBad", "10"), Utils.AppSettingsCulture);
            SensorThresholdBottomGood = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.BottomGood", "0.0"), Utils.AppSettingsCulture);
            // The bottom defaults are 0.0 for good and -0.1 for bad, unlike the 10 used for depth
            // and altitude.
            SensorThresholdBottomBad = double.Parse(Utils.SafeGetAppSetting("SensorThreshold.BottomBad", "-0.1"), Utils.AppSettingsCulture);
            SurfacePlotSmoothingFactor = double.Parse(Utils.SafeGetAppSetting("SurfacePlot.SmoothingFactor", "2.0"), Utils.AppSettingsCulture);
            SurfacePlotTaperMargin = int.Parse(Utils.SafeGetAppSetting("SurfacePlot.TaperMargin", "21"), Utils.AppSettingsCulture);
            SurfacePlotSmoothingTension = double.Parse(Utils.SafeGetAppSetting("SurfacePlot.SmoothingTension", "0.25"), Utils.AppSettingsCulture);
            SurfacePlotOverrelaxationFactor = double.Parse(Utils.SafeGetAppSetting("SurfacePlot.OverrelaxationFactor", "1.4"), Utils.AppSettingsCulture);
            GpsStartLocation = new GeoPoint(Convert.ToDouble(Utils.SafeGetAppSetting("GPS.Simulator.StartLatitude", "0"), Utils.AppSettingsCulture), Convert.ToDouble(Utils.SafeGetAppSetting("GPS.Simulator.StartLongitude", "0"), Utils.AppSettingsCulture));
            GpsSimulatorSampleRate = Convert.ToDouble(Utils.SafeGetAppSetting("GPS.Simulator.SampleRate", "2.0"), Utils.AppSettingsCulture);
            SimulatorSampleFilePath = Utils.SafeGetAppSetting("SurveyFilePath", "SampleSurveyData-SQ.txt");
            IsPositionWantedOnRepeater = Utils.SafeGetAppSetting("Repeater.IsPositionWanted", "false").ToLower() == "true";
            RepeatReadingsOnly = Utils.SafeGetAppSetting("Repeater.RepeatReadingsOnly", "true").ToLower() == "true";

            // Runs last and replaces the scale factor dictionary with defaults overlaid by stored
            // values.
            LoadVectorMagScaleFactors();
        }

        #region Vector Mag Scale Factors

        /// <summary>
        /// Default factor for each named channel; the keys also form the setting names
        /// "VectorMag.ScaleFactor.&lt;key&gt;".
        /// </summary>
        private static Dictionary<string, double> _defaultVectorMagScaleFactors = new Dictionary<string, double>
        {
            { "MagX", 0.0077486038 },
            { "MagY", 0.0077486038 },
            { "MagZ", 0.0077486038 },
            { "Pitch", -1 },
            { "Roll", 1 },
            { "Heading", -1 },
            { "GyroX",  1 },
            { "GyroY",  -1 },
            { "GyroZ",  -1 },
            { "AccX",  -1 },
            { "AccY",  1 },
            { "AccZ",  1 },
            { "ImuMagX",  1000 },
            { "ImuMagY",  -1000 },
            { "ImuMagZ",  -1000 },
            { "StatusPitch",  -1 },
            { "StatusRoll",  1 },
            { "StatusTemperatureScale",  0.01001445 },
            { "StatusTemperatureOffset",  -273.12595008 },
            { "StatusTiltXScale",  -0.0000595 },
            { "StatusTiltYScale",  -0.00005958 },
            { "StatusTiltXOffset",  1.26686898 },
            { "StatusTiltYOffset",  1.26022460 },
        };

        /// <summary>
        /// Replaced as a whole by the methods below rather than modified in place, so a reader
        /// holding the old dictionary keeps the old values.
        /// </summary>
        public static Dictionary<string, double> VectorMagScaleFactors { get; set; }

        public static void SetDefaultScaleFactors()
        {
            // Copies the defaults so later changes to VectorMagScaleFactors never alter the
            // built-in table; nothing is persisted here.
            VectorMagScaleFactors = new Dictionary<string, double>(_defaultVectorMagScaleFactors);
            NotifyPropertyChanged(nameof(VectorMagScaleFactors));
        }

        private static void LoadVectorMagScaleFactors()
        {
            // Seeds the defaults so the loop below has the full key set to look up.
            SetDefaultScaleFactors();
            var theValues = new Dictionary<string, double>();
            foreach (var kvp in VectorMagScaleFactors)
            {
                // Only keys in the default table are read, so stored factors under other names are
                // ignored; e.g. a stored "VectorMag.ScaleFactor.Roll" of "-1" makes Roll -1, and a
                // missing one keeps the default.
                theValues.Add(kvp.Key, double.Parse(
                    Utils.SafeGetAppSetting("VectorMag.ScaleFactor." + kvp.Key, kvp.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    System.Globalization.CultureInfo.InvariantCulture));
            }
            // Publishes a second change event after the one raised by SetDefaultScaleFactors.
            VectorMagScaleFactors = theValues;
            NotifyPropertyChanged(nameof(VectorMagScaleFactors));
        }

        /// <summary>
        /// One named scale factor and its value, the input to CopyScaleFactorsToDictionary.
        /// </summary>
        public class PropVal
        {
            public PropVal(string p, double v)
            {
                Property = p; Value = v;
            }

            public string Property { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// Persists each given factor with invariant formatting and then installs exactly those
        /// entries as the new dictionary.
        /// </summary>
        public static void CopyScaleFactorsToDictionary(IEnumerable<PropVal> scaleFactors)
        {
            var theValues = new Dictionary<string, double>();
            foreach (var v in scaleFactors)
            {
                Utils.SaveAppSetting("VectorMag.ScaleFactor." + v.Property, v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // A repeated property name makes Dictionary.Add throw after earlier entries have
                // already been saved.
                theValues.Add(v.Property, v.Value);
            }
            // Channels absent from the input are missing from the dictionary until the next Load
            // fills them from settings or defaults.
            VectorMagScaleFactors = theValues;
            NotifyPropertyChanged(nameof(VectorMagScaleFactors));
        }


        #endregion Vector Mag Scale Factors
    }
}
