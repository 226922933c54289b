/*
 * SYN 2 transceiver GPS status reply from the seven-field "#gpos" template. The output flags are
 * true only for "1", and the integer fields use int.Parse, which throws on bad text.
 */
using System;
using ELREVEX.Parsing.Responses.Syn;

namespace ELREVEX.Parsing.Responses.Transceiver;

public class SynTxcvrGpsStatusRO : SynRO, IDeviceRO
{
    /// <summary>
    /// The -1 defaults let a missing field be told apart from a loaded 0.
    /// </summary>
    public int GpsType { get; set; } = -1;
    public int SyncPrecision { get; set; } = -1;

    public SynTxcvrGpsStatusRO()
    {
        ResponseName = GetType().Name;
    }

    public int Status { get; set; }
    public bool HasGps { get; set; }
    public bool IsLocked { get; set; }
    public bool ProcessedOutputEnabled { get; set; }
    public bool RawOutputEnabled { get; set; }

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "ProcessedOutputEnabled":
                ProcessedOutputEnabled = responseField.StringValue == "1";
                break;
            case "RawOutputEnabled":
                RawOutputEnabled = responseField.StringValue == "1";
                break;
            case "GpsType":
                GpsType = Int32.Parse(responseField.StringValue);
                break;
            case "Status":
                Status = int.Parse(responseField.StringValue);
                // Status sets both flags at once: 3 means locked, and any positive code means GPS
                // is present. So 2 gives HasGps true and IsLocked false, while 0 or a negative
                // value clears both.
                IsLocked = Status == 3;
                HasGps = Status > 0;
                break;
            case "SyncPrecision":
                SyncPrecision = int.Parse(responseField.StringValue);
                break;
            default:
                base.Load(responseField);
                break;
        }
    }
}
