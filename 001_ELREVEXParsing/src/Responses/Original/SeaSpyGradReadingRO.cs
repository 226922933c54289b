/*
 * Holds one SeaSPY gradiometer reading with a forward and an aft sensor. The constructor sets the
 * magnetometer type and name. It also starts the field, gradient, altitude and aft depth values at
 * NaN, so a reading that omits them can be told from a real zero. Load maps each named field:
 * numbers through Parser.DoubleParse or Convert.ToInt32, status flags by matching a single letter,
 * and altitudes through InterpretAltitude. Any other name goes to the MagReadingRO base loader.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class SeaSpyGradReadingRO : MagReadingRO, IDeviceRO
    {
        #region Constructors

        public SeaSpyGradReadingRO ()
        {
            ResponseName = GetType().Name;
            MagType = MagType.Gradiometer;
            MagName = "SeaSPY Gradiometer";
            // Runs last in the constructor, so the NaN values are in place before any Load call.
            InitializeNullableFields();
        }

        #endregion

        public double MagneticField { get; set; }
        public int MeasurementTime { get; set; }
        public int SignalStrength { get; set; }
        public bool WeakSignal { get; set; }
        public bool PoorReading { get; set; }
        public bool GradientCondition { get; set; }
        public double Depth { get; set; }
        public double AftField { get; set; }
        public int AftSignalStrength { get; set; }
        public int AftMeasurementTime { get; set; }
        public bool AftGradientCondition { get; set; }
        public bool AltPoorReading { get; set; }
        public bool AltWeakSignal { get; set; }
        public double Depth2 { get; set; }
        public double Altitude2 { get; set; }
        public double Gradient { get; set; }

        public override void Load(ResponseField r)
        {
            switch (r.FieldName)
            {

                case "ReadingTime":
                    // The reading time goes through Parser's mag date conversion with the flag
                    // true; the transceiver position reply passes false.
                    ReadingTime = Parser.ConvertMagDateStringToDateTime(r.StringValue, true);

                    break;

                case "MagneticField":
                    MagneticField = Parser.DoubleParse(r.StringValue);
                    break;

                case "SignalStrength":
                    // Convert.ToInt32 throws FormatException on non-numeric text, so a bad count
                    // stops the load instead of defaulting.
                    SignalStrength = Convert.ToInt32(r.StringValue);
                    break;

                case "MeasurementTime":
                    MeasurementTime = Convert.ToInt32(r.StringValue);
                    break;

                case "GradientCondition":
                    // Exact, case-sensitive match: "G" gives true, and any other text, "g"
                    // included, gives false. The weak and poor flags below follow the same rule
                    // with "W" and "P".
                    GradientCondition = r.StringValue == "G";
                    break;

                case "WeakSignal":
                    WeakSignal = r.StringValue == "W";
                    break;

                case "PoorReading":
                    PoorReading = r.StringValue == "P";
                    break;

                case "TowFishDepth":
                    // The device's TowFishDepth is stored as Depth, which is not set to NaN, so a
                    // missing forward depth reads 0.
                    Depth = Parser.DoubleParse(r.StringValue);
                    break;

                case "Altitude":
                    Altitude = InterpretAltitude(r.StringValue);
                    break;

                case "AftMagneticField":
                    AftField = Parser.DoubleParse(r.StringValue);
                    break;

                case "AftSignalStrength":
                    AftSignalStrength = Convert.ToInt32(r.StringValue);
                    break;

                case "AftMeasurementTime":
                    AftMeasurementTime = Convert.ToInt32(r.StringValue);
                    break;

                case "AftGradientCondition":
                    AftGradientCondition = r.StringValue == "G";
                    break;

                case "AltWeakSignal":
                    AltWeakSignal = r.StringValue == "W";
                    break;

                case "AltPoorReading":
                    AltPoorReading = r.StringValue == "P";
                    break;

                case "Altitude2":
                    Altitude2 = InterpretAltitude(r.StringValue);
                    break;

                case "AftTowFishDepth":
                    // The aft depth goes to Depth2, which starts at NaN.
                    Depth2 = Parser.DoubleParse(r.StringValue);
                    break;

                case "Gradient":
                    Gradient = Parser.DoubleParse(r.StringValue);
                    break;
                default:
                    base.Load(r);
                    break;
            }
        }

        /// <summary>
        /// Sets only Gradient, AftField, MagneticField, Altitude, Altitude2 and Depth2 to NaN;
        /// Depth and the integer and bool members keep their type defaults.
        /// </summary>
        private void InitializeNullableFields()
        {
            Gradient = double.NaN;
            AftField = double.NaN;
            MagneticField = double.NaN;
            Altitude = double.NaN;
            Altitude2 = double.NaN;
            Depth2 = double.NaN;
        }
    }
}
