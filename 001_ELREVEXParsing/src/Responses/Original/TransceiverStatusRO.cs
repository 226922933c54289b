using ELREVEX.Infrastructure;

namespace ELREVEX.Parsing.Responses.Original
{
    public class TransceiverStatusRO : ScanSensorsRO, IDeviceRO
    {
        /// <summary>
        /// Defaults stand until a SyncState field arrives: precision zero, no lock, and GPS assumed
        /// present.
        /// </summary>
        public int? SyncPrecision { get; set; } = 0;
        public bool? HasLock { get; set; } = false;
        public bool? HasTransceiverGps { get; set; } = true;

        #region Methods

        public override void Load (ResponseField r)
        {
            // SyncState may arrive as several fields, one per token, so a number, "Pos" and "Lock"
            // can each set the flags in turn.
            if (r.FieldName == "SyncState")
            {
                // Input data snippet: "[Pos | 9 | Lock]" or "Pos | 10 | Lock]"

                //If the transceiver has GPS on then the transceiver will respond with a numeric value of 0-9 indicating the number of seconds of GPS sync data present in memory. 0 being the least accurate and 9 being the most accurate. Once the value reaches 9 it will be locked to GPS time and “Lock” will also be displayed. The “Pos” keyword is always displayed if the transceiver has GPS installed.


                int secondsValue;
                // A numeric token is the count of seconds of GPS sync data, 0 to 9 per the note
                // above.
                if (int.TryParse(r.StringValue, out secondsValue))
                {
                    // has GPS, Pos text is assumed even though not returned in the number then pipe
                    SyncPrecision = secondsValue;
                    HasLock = true;
                    HasTransceiverGps = true;

                }


                // A numeric token matches neither case, so the values set above are kept for it.
                switch (r.StringValue)
                {
                    case "Lock":
                        HasLock = false;
                        HasTransceiverGps = true; // has GPS but not locked

                        break;
                    case "Pos":
                        HasLock = false;
                        HasTransceiverGps = true; // has GPS but not locked
                        break;
                    
                }



                // SyncState never reaches the base class.
                return;

            }
            
            base.Load(r);

        }
        #endregion //Methods
    }
}
