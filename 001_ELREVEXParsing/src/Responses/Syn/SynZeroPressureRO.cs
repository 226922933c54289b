/*
 * Zero-pressure reply in which IsSet is true only for "1". Voltage and Depth use TryParse with
 * MagCulture, so bad text keeps the earlier value (0 by default) instead of throwing.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynZeroPressureRO : SynRO, IDeviceRO
{
    public SynZeroPressureRO()
    {
        ResponseName = GetType().Name;
    }

    public bool IsSet { get; set; }
    public double Voltage { get; set; }
    public double Depth { get; set; }
    public override void Load(ResponseField rf)
    {
        switch (rf.FieldName)
        {
            case "IsSet":
                IsSet = rf.StringValue == "1";
                break;
            case "Voltage":
                if (!double.TryParse(rf.StringValue, Utils.MagCulture, out var v)) break;
                Voltage = v;
                break;
            case "Depth":
                if (!double.TryParse(rf.StringValue, Utils.MagCulture, out var d)) break;
                Depth = d;
                break;
            // Other names, SentenceName and NodeId included, go to SynRO.
            default:
                base.Load(rf);
                break;
        }
    }
}
