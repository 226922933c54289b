/*
 * Keeps the time prompt text of a transceiver reply and passes every other non-blank field to the
 * DeviceRO loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TxcvrTimePromptRO : DeviceRO, IDeviceRO
    {
        #region Instance Fields

        public string TimePrompt { get; set; }

        #endregion

        #region Constructors

        public TxcvrTimePromptRO()
        {
            ResponseName = GetType().Name;
        }
        #endregion //Constructors

        #region Methods

        public override void Load(ResponseField r)
        {
            // Blank text returns before the name check, so a blank field of any name, TimePrompt
            // included, is neither stored nor passed to base.Load.
            if( string.IsNullOrWhiteSpace(r.StringValue))
            {
                return;
            }

            if (r.FieldName == "TimePrompt")
            {
                 TimePrompt= r.StringValue;
                return;
            }

            base.Load(r);
        }

        #endregion //Methods
    }
}
