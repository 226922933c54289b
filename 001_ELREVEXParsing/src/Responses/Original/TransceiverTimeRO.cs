/*
 * Converts the MagTime field into Time through Parser.ConvertTransceiverDateStringToDateTime;
 * every other field goes to the base loader.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TransceiverTimeRO : DeviceRO, IDeviceRO, ITimeRO
    {
        #region Constructors

        public TransceiverTimeRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion

        public DateTime Time { get; set; }

        public override void Load(ResponseField r)
        {
            if (r.FieldName == "MagTime")
            {
                // The conversion and its handling of bad text are Parser's; this class only stores
                // the result.
                Time = Parser.ConvertTransceiverDateStringToDateTime(r.StringValue);
                return;
            }
            
            base.Load(r);
        }

    }
}
