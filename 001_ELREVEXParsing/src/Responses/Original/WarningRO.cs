/*
 * Captures the text of a device warning reply; every field other than Message goes to the base
 * loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class WarningRO : DeviceRO, IDeviceRO
    {
        public string Message;

        #region Constructors

        public WarningRO ()
        {
            ResponseName = GetType().Name;
        }

        #endregion

        #region Methods

        public override void Load(ResponseField r)
        {
            if (r.FieldName == "Message")
            {
                // Stored verbatim, blank text included.
                Message = r.StringValue;
                return;
            }
            
            base.Load(r);
        }

        #endregion


    }
}
