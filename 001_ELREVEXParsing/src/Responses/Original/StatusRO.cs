/*
 * Holds a device status reply. Each known field is parsed to its own type, and any other field is
 * passed to base.Load.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class StatusRO : DeviceRO, IDeviceRO
    {
        #region Properties
        public string UnitNumber { get; set; }
        public bool AutoTuning { get; set; }
        public int TuningValue { get; set; }

        public LongDeflectSetting LongDeflect { get; set; }
        public double SampleRate { get; set; }

        #endregion

        #region Constructors

        public StatusRO ()
        {
            ResponseName = GetType().Name;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each field is converted when its name arrives, so members whose fields never come keep
        /// their type defaults.
        /// </summary>
        public void Load(ResponseField rsp)
        {
            switch (rsp.FieldName)
            {
                case "UnitNumber":
                    UnitNumber = rsp.StringValue;
                    break;
                // The incoming name is "Autotuning" with a lower-case t, and matching is
                // case-sensitive.
                case "Autotuning":
                    AutoTuning = Parser.BoolParse(rsp.StringValue);
                    break;
                case "TuningValue":
                    // Convert.ToInt32 throws on non-numeric text and gives 0 for null.
                    TuningValue = Convert.ToInt32(rsp.StringValue);
                    break;
                case "LongDeflect":
                    LongDeflect = Parser.LongDeflectParse(rsp.StringValue);
                    break;
                case "SampleRate":
                    SampleRate = Convert.ToDouble(rsp.StringValue);
                    break;
                default:
                    base.Load(rsp);
                    break;

            }
        }

        #endregion


    }
}
