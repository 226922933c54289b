/*
 * Holds a GPS event reply. Load stores the marker text and checksum, drops the sentence name, and
 * passes every other field to the DeviceRO base loader.
 */
namespace ELREVEX.Parsing.Responses.Gps
{
    public class GPSEVTRO : DeviceRO, IDeviceRO
    {
        public string Checksum;
        public string MarkerText;

        #region Constructors
        public GPSEVTRO ()
        {
            ResponseName = GetType().Name;
        }
        #endregion

        #region Methods
        public override void Load (ResponseField r)
        {
            switch (r.FieldName)
            {
                case "MarkerText":
                    MarkerText = r.StringValue;
                    return;
                case "Checksum":
                    Checksum = r.StringValue;
                    return;
                // SentenceName returns here, so it never reaches base.Load.
                case "SentenceName":
                    return;
            }
            base.Load(r);
        }

        #endregion
    }
}
