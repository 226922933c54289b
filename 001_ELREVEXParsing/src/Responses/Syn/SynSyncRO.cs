/*
 * Sync reply holding two flags, Val1 and Val2, each true only when its text is exactly "1".
 * "true", "01" or empty text all give false, and other names go to SynRO.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn
{
    /// <summary>Response to the sync command</summary>
    public class SynSyncRO : SynRO, IDeviceRO
    {
        public SynSyncRO()
        {
            ResponseName = GetType().Name;
        }


        public bool Val1 { get; set; }
        public bool Val2 { get; set; }


        public override void Load(ResponseField responseField)
        {
            switch (responseField.FieldName)
            {
                case "Val1":
                    Val1 = responseField.StringValue == "1";
                    break;
                case "Val2":
                    Val2 = responseField.StringValue == "1";
                    break;
                default:
                    base.Load(responseField);
                    break;
            }
        }
    }
}
