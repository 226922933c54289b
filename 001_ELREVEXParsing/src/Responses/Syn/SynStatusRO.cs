/*
 * SYN 2 transceiver status with voltage, current and power readings, filled by the five-field
 * "#stat" template in TxcvrSyn2TemplateList.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynStatusRO : SynRO, IDeviceRO
{
    public SynStatusRO()
    {
        ResponseName = GetType().Name;
    }

    public double Voltage { get; set; }

    public double Current { get; set; }

    public double Power { get; set; }

    /// <summary>
    /// Values are parsed with Double.Parse, which throws on bad text, using MagCulture.
    /// </summary>
    public override void Load(ResponseField responseField)
    {
        // A parse failure escapes Load and is rethrown by DeviceRO.LoadFromResponseFields with
        // this response's name. SentenceName and NodeId go to SynRO.
        switch (responseField.FieldName)
        {
            case "Voltage":
                Voltage = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            case "Current":
                Current = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            case "Power":
                Power = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            default:
                base.Load(responseField);
                break;
        }
    }
}
