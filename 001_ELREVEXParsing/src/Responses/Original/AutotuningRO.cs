/*
 * Overrides LoadFromResponseFields instead of Load, so only "Autotuning" is mapped and every other
 * field goes straight to DeviceRO.Load, which throws. Without the base try/catch, that exception
 * is not wrapped with the response name.
 */
using System.Collections.ObjectModel;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Original;

public class AutotuningRO : DeviceRO, IDeviceRO
{
    public AutotuningRO()
    {
        ResponseName = GetType().Name;
    }

    public bool Autotuning { get; set; }

    public override void LoadFromResponseFields(Collection<ResponseField> responseFields)
    {
        foreach (var rFields in responseFields)
        {
            if (rFields.FieldName == "Autotuning")
            {
                Autotuning = Parser.BoolParse(rFields.StringValue);
            }
            else
            {
                base.Load(rFields);
            }
        }
    }
}
