/*
 * Captures the prompt text of a tuning prompt reply; every field other than Prompt goes to the
 * base loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TuningPromptRO : DeviceRO, IDeviceRO
    {
        public string Prompt;

        #region Constructors

        public TuningPromptRO ()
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
