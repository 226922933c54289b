/*
 * Adds IsSetAfterReboot, parsed with Parser.BoolParse. IsOn falls through to OnOffROBase, and
 * unknown names pass through SynRO to DeviceRO, which throws.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynIsMasterRO : OnOffROBase, IDeviceRO
{
    public SynIsMasterRO()
    {
        ResponseName = GetType().Name;
    }
    public bool IsSetAfterReboot { get; set; }

    public override void Load(ResponseField responseField)
    {
        if (responseField.FieldName == "IsSetAfterReboot")
        {
            IsSetAfterReboot = Parser.BoolParse(responseField.StringValue);
            return;
        }
        base.Load(responseField);
    }
}
