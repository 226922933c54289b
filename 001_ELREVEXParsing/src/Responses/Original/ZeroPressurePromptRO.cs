/*
 * Captures the prompt text of a pressure zeroing prompt; every field other than Prompt goes to the
 * base loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class ZeroPressurePromptRO : DeviceRO, IDeviceRO
    {
        public string Prompt;

        #region Constructors

        public ZeroPressurePromptRO ()
        {
            ResponseName = GetType().Name;
        }

        #endregion

        #region Methods

        public override void Load(ResponseField r)
        {
            if (r.FieldName == "Prompt")
            {
                // Stored verbatim, blank text included.
                Prompt = r.StringValue;
                return;
            }
            
            base.Load(r);
        }

        #endregion


    }
}
