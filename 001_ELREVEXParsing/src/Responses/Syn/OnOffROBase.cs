using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn
{
    /// <summary>
    /// This response type is common for many SYN commands; such as cond, autoOff, blink, etc. 
    /// </summary>
    public class OnOffROBase : SynRO, IDeviceRO
    {
        public bool IsOn { get; set; }

        /// <summary>
        /// Fields other than IsOn go to SynRO, which handles the sentence and node fields.
        /// </summary>
        public override void Load(ResponseField responseField)
        {
            if (responseField.FieldName == "IsOn")
            {
                IsOn = Parsing.Parser.BoolParse(responseField.StringValue);
                return;
            }
            base.Load(responseField);
        }
    }
}
