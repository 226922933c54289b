/*
 * Derives from DeviceRO rather than SynRO, so it declares its own SentenceName and keeps
 * SerialNumber and EnabledSensors as raw strings. A NodeId field has no case here and would throw
 * in DeviceRO.Load.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynConsRO : DeviceRO, IDeviceRO
{
    public string SentenceName { get; set; }
    public string SerialNumber { get; set; }
    public string EnabledSensors { get; set; }

    public SynConsRO()
    {
        ResponseName = GetType().Name;
    }
    public override void Load(ResponseField r)
    {
        switch (r.FieldName)
        {
            case "SentenceName":
                SentenceName = r.StringValue;
                break;
            case "SerialNumber":
                SerialNumber = r.StringValue;
                break;
            case "EnabledSensors":
                EnabledSensors = r.StringValue;
                break;
            default:
                base.Load(r);
                break;
        }
    }
}
