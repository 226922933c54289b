/*
 * Shared base for parsers that turn one text line into a magnetometer reading and a GPS reading.
 * Parse creates both result objects again, takes one token per column definition and passes each
 * token to its column's Parse, in order. The setters write parsed values into whichever readings
 * the current call created. Column definitions are fetched once and cached in
 * FoundColumnDefinitions, so later lines reuse them. The time setters keep the date and the time
 * of day separate, and they copy the combined value into every timestamp field.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;

namespace ELREVEX.Parsing
{
    public abstract class MagReadingParserBase : IMagReadingParserBase
    {
        /// <summary>
        /// The result codes are negative so they never clash with a failing column's index, which
        /// is always zero or more.
        /// </summary>
        public const int OK = -1;

        public const int Excluded = -2;

        public const int CommandResponse = -3;

        public abstract bool CanParse(string line);
        
        protected abstract List<IColumnDefinition> GetColumnDefinitions();

        protected List<IColumnDefinition> FoundColumnDefinitions { get; set; }

        protected List<IColumnDefinition> AllColumnDefinitions
        {
            // When no list has been assigned, the getter builds a new one from
            // GetColumnDefinitions on every read and never stores it.
            get { return _allColumnDefinitions ?? GetColumnDefinitions(); }
            set { _allColumnDefinitions = value; }
        }

        private List<IColumnDefinition> _allColumnDefinitions;

        public string Name { get; set; }

        public MagReadingVO MagReading { get; set; }

        public GPSGGAReadingVO GpsReading { get; set; }
        public virtual int Parse(string line)
        {
            InitResultObjects();

            // Cached after the first call: the result objects are rebuilt for every line, but the
            // columns are not.
            FoundColumnDefinitions = FoundColumnDefinitions ?? GetColumnDefinitions();

            var tokens = ExtractTokens(line);
            // With the base ExtractTokens this never fires, because it returns exactly one token
            // per column; it only matters for overrides that split the line themselves.
            if (tokens.Count < FoundColumnDefinitions.Count)
            {
                return Excluded;
            }

            var columnIndex = 0;
            try
            {
                for (columnIndex = 0; columnIndex < FoundColumnDefinitions.Count; columnIndex++)
                {
                    // An optional column that fails is skipped and parsing goes on; only a failing
                    // required column stops it and returns its index, for example 2 for the third
                    // column.
                    if (!FoundColumnDefinitions[columnIndex].Parse(tokens[columnIndex]) && FoundColumnDefinitions[columnIndex].IsRequired)
                    {
                        return columnIndex;
                    }
                }
            }
            catch
            {
                // An exception from any column is logged and reported as that column's index, the
                // same kind of result as an ordinary failure.
                Logger.WriteLine("Fixed Length Mag Reading Importer failed to parse line: \n     " + line, LogCategory.Warning);
                return columnIndex;
            }
            
            return OK;
        }

        protected virtual List<string> ExtractTokens(string line)
        {
            var items = new List<string>();
            foreach (var columnDefinition in FoundColumnDefinitions)
            {
                items.Add(columnDefinition.ExtractToken(line));
            }

            return items;
        }

        protected virtual void InitResultObjects()
        {
            MagReading = new MagReadingVO(initSensors:true);
            GpsReading = new GPSGGAReadingVO();

        }

        protected virtual void InitBasestationReading()
        {
            MagReading = new MagReadingVO(initSensors: false);
            // Builds the sensor lists for the base station layout and leaves GpsReading unchanged.
            MagReading.InitSensorLists(MagStructure.GetBaseStation());
        }

        protected bool SetTime(TimeSpan timeSpan)
        {
            // Keeps the date part and replaces only the time of day, so SetTime and SetDate can be
            // called in either order and the result combines both.
            MagReading.ReadingTime = MagReading.ReadingTime.Date.Add(timeSpan);
            SyncTimes();
            return true;
        }

        protected bool SetDate(DateTime dateTime)
        {
            MagReading.ReadingTime = dateTime.Date.Add(MagReading.ReadingTime.TimeOfDay);
            SyncTimes();
            return true;
        }

        protected void SyncTimes()
        {
            // Every timestamp is overwritten with the combined reading time, while SystemTime is
            // set from the current UTC clock rather than from a parsed value.
            MagReading.MagReadingTime = MagReading.ReadingTime;
            MagReading.GPSTime = MagReading.ReadingTime;
            // Base station parsers build no GPS reading.
            if (GpsReading != null) GpsReading.ReadingTime = MagReading.ReadingTime;
            MagReading.SystemTime = DateTime.UtcNow;
            if (GpsReading != null) GpsReading.SystemTime = DateTime.UtcNow;
        }

        public bool SetMagField(double magField)
        {
            MagReading.MagneticField = magField;
            return true;
        }

        public bool SetSignalStrength(double signalStr)
        {
            // The cast truncates toward zero, so 42.9 becomes 42 and -3.7 becomes -3.
            MagReading.SignalStrength = (int) signalStr;
            return true;
        }

        public bool SetLatitude(double lat)
        {
            GpsReading.Latitude = lat;
            GpsReading.FishLatitude = lat;

            return true;
        }

        public bool SetLongitude(double lon)
        {
            GpsReading.Longitude = lon;
            GpsReading.FishLongitude = lon;

            return true;
        }

        public bool SetAltitude(double alt)
        {
            GpsReading.Altitude = alt;
            MagReading.Altitude = alt;

            return true;
        }

        public bool SetSatelliteCount(int satCount)
        {
            GpsReading.SatelliteCount = satCount;
            // More than four satellites counts as a fix: 5 gives 1 and 4 gives 0.
            GpsReading.FixQuality = satCount > 4 ? 1 : 0;
            return true;
        }

        public bool SetDepth(double depth)
        {
           MagReading.Depth = depth;
            return true;
        }

        public bool SetHeading(double heading)
        {
            MagReading.Heading = heading;
            return true;
        }

        public bool SetPitch(double pitch)
        {
          MagReading.Pitch = pitch; 
            return true;
        }

        public bool SetRoll(double roll)
        {
            MagReading.Roll = roll;
            return true;
        }

        internal bool SetMeasurementDuration(int measurementTime)
        {
            MagReading.MeasurementTime = measurementTime;
            return true;
        }

        internal void SetGradientCondition()
        {
            MagReading.GradientCondition = true;
        }

        internal void SetWeakSignal()
        {
            MagReading.WeakSignal = true;
        }

        internal void SetPoorReading()
        {
            MagReading.PoorReading = true;
        }

        internal void SetMistuned()
        {
            MagReading.InstrumentMistuned = true;
        }

        internal bool SetSystemDate(DateTime dateTime)
        {
            // Adds the reading's time of day to dateTime as it is given, without dropping any time
            // part that dateTime already has.
            MagReading.SystemTime = dateTime.Add(MagReading.ReadingTime.TimeOfDay);
            return true;
        }

        internal bool SetSystemTime(TimeSpan timeSpan)
        {
            MagReading.SystemTime = MagReading.ReadingTime.Add(timeSpan);
            return true;
        }

        internal bool SetLeak(int leak)
        {
            MagReading.LeakSensor = leak;
            return true;
        }

        internal bool SetHorizontalDilution(double hdop)
        {
            GpsReading.HorizontalDilution = hdop;
            // Three bands: 99.9 or more gives 6, 5 or less gives 1, and any value in between, such
            // as 7.2, gives 0.
            GpsReading.FixQuality = hdop >= 99.9 ? 6 : hdop <= 5 ? 1 : 0;
            return true;
        }

        internal bool SetWarningMessage(string arg)
        {
            return true;
        }

        internal bool SetSignalQuality(int sigQuality)
        {
            MagReading.SignalQuality = sigQuality;
            return true;
        }

        public bool? IsLocked { get; set; }

        internal bool SetFlags(string s)
        {
            // Each letter is looked for anywhere in the string on its own, so "GW" sets both the
            // gradient and weak-signal flags; this method only ever sets flags and never clears
            // them.
            if (s.Contains("G")) SetGradientCondition();
            if (s.Contains("P")) SetPoorReading();
            if (s.Contains("W")) SetWeakSignal();
            if (s.Contains("M")) SetMistuned();
            return true;
        }
    }
}
