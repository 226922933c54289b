/*
 * Base-station reading response. Load maps four named fields and throws on anything else without
 * calling the base chain.
 */
using System;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Original;

public class BaseStationRO : DeviceRO, IDeviceRO
{
    public BaseStationRO()
    {
        ResponseName = GetType().Name;
    }

    public DateTime ReadingTime { get; set; }

    public double MagneticField { get; set; }

    public bool WeakSignal { get; set; }

    public bool GradientCondition { get; set; }

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "ReadingTime":
                ReadingTime = Parser.ConvertMagDateStringToDateTime(responseField.StringValue);
                break;
            case "MagneticField":
                MagneticField = Parser.DoubleParse(responseField.StringValue);
                break;
            case "WeakSignal":
                // Both flags are exact, case-sensitive matches: "W" sets WeakSignal and "G" sets
                // GradientCondition, and any other text, including lowercase or empty, gives
                // false.
                WeakSignal = responseField.StringValue == "W";
                break;
            case "GradientCondition":
                GradientCondition = responseField.StringValue == "G";
                break;
            // Unknown names throw here directly rather than through base.Load, with the same
            // message DeviceRO.Load uses.
            default:
                throw new System.Exception("Unexpected fieldname in fields for " + GetType().Name);
        }
    }

}
