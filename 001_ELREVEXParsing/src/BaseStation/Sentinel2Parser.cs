/*
 * Reads comma-separated base-station files whose columns are found by header text rather than by
 * position. Reading date, time, field, signal strength, duration and flags are marked required,
 * while the system date and time are optional. Each definition pairs a display name with its
 * header text and a setter for the current reading.
 */
using System.Collections.Generic;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class Sentinel2Parser : BaseStationHeaderedParser
    {
        public Sentinel2Parser()
        {
            Delimiter = ',';
            Name = "Sentinel-2 Parser";
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            return
            [
                new DateTimeColumnDefinition("Date", "Reading_Date", true, SetDate),
                new TimeSpanColumnDefinition("Time", "Reading_Time", true, SetTime),
                new DoubleColumnDefinition("Magnetic Field", "Magnetic_Field", true, SetMagField),
                new DoubleColumnDefinition("Signal Strength", "Signal_Strength", true, SetSignalStrength),
                new IntColumnDefinition("MeasurementDuration", "Measurement_Duration", true, SetMeasurementDuration),
                new StringColumnDefinition("Flags", "Flags(GPWM)", true, SetFlags),
                new DateTimeColumnDefinition("System Date", "System_Date", false, SetSystemDate),
                new TimeSpanColumnDefinition("System Time", "System_Time", false, SetSystemTime)
            ];
        }
    }
}
