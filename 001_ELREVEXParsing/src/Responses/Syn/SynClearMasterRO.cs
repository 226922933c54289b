/*
 * Clear-master reply in which Success is true only for exactly "1". Other fields go to SynRO, and
 * unknown names throw in DeviceRO.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynClearMasterRO : SynRO, IDeviceRO
{
    public bool Success { get; set; }

    public SynClearMasterRO()
    {
        ResponseName = GetType().Name;
    }

    public override void Load(ResponseField r)
    {
        if (r.FieldName == "Success")
        {
            Success = (r.StringValue == "1");
            return;
        }
        base.Load(r);
    }
}
