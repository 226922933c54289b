/*
 * Maps the single "Autotuning" field through Parser.BoolParse into AutoTuning. Any other field
 * name throws here without reaching DeviceRO.Load, and DeviceRO.LoadFromResponseFields wraps that
 * exception.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Original;

public class AutoTuningStatusRO : DeviceRO, IDeviceRO
{
    public AutoTuningStatusRO()
    {
        ResponseName = GetType().Name;
    }

    public bool AutoTuning { get; set; }

    public override void Load(ResponseField responseField)
    {
        if (responseField.FieldName == "Autotuning")
        {
            AutoTuning = Parser.BoolParse(responseField.StringValue);
        }
        else
        {
            throw new System.Exception("Unexpected fieldname in fields for " + GetType().Name);
        }
    }
}
