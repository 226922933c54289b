/*
 * SYN 1 transceiver status reply filled by the eight-field "#stat" template in
 * TxcvrSyn1TemplateList. It holds power readings plus GPS presence, lock and sync precision.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses.Syn;

namespace ELREVEX.Parsing.Responses.Transceiver;

public class SynPowerAndGpsStatusRO : SynRO, IDeviceRO
{
    public SynPowerAndGpsStatusRO()
    {
        ResponseName = GetType().Name;
    }

    public double Voltage { get; set; }

    public double Current { get; set; }

    public double Power { get; set; }

    public bool HasGps { get; set; }

    public bool HasLock { get; set; }

    public int SyncPrecision { get; set; }

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "Voltage":
                // Double.Parse uses MagCulture and throws on bad text, which
                // LoadFromResponseFields wraps.
                Voltage = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            case "Current":
                Current = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            case "Power":
                Power = Double.Parse(responseField.StringValue, Utils.MagCulture);
                break;
            case "HasGps":
                HasGps = responseField.StringValue == "0";
                break;
            case "HasLock":
                // HasLock is true only for "3"; any other code, including "2", gives false.
                HasLock = responseField.StringValue == "3";
                break;
            case "SyncPrecision":
                // int.Parse uses the current culture and throws on empty or non-integer text.
                // DeviceRO.LoadFromResponseFields then wraps the error with this response's name.
                SyncPrecision = int.Parse(responseField.StringValue);
                break;
            default:
                // SentenceName and NodeId fall through to SynRO.
                base.Load(responseField);
                break;
        }
    }
}
