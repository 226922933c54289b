/*
 * Node-list reply in which every field named "Id..." adds one entry to three parallel lists, so
 * index i of Ids, InstalledSensorFlags and EnabledSensorFlags describes the same node.
 */
using System.Collections.Generic;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynNodeListRO : SynRO, IDeviceRO
{
    public List<string> Ids { get; set; } = new();
    public List<string> InstalledSensorFlags { get; set; } = new();
    public List<string> EnabledSensorFlags { get; set; } = new();
    public int FormatId { get; set; }
    public int Count { get; set; }

    public SynNodeListRO()
    {
        ResponseName = GetType().Name;
    }

    public override void Load(ResponseField r)
    {
        if (r.FieldName.StartsWith("Id"))
        {
            // The value "12-3/1" yields Id "12", installed flags "3" and enabled flags "1". Text
            // without a '-' is skipped and adds nothing to any list.
            var ids = r.StringValue.Split("-");
            if (ids.Length < 2)
            {
                return;
            }
            Ids.Add(ids[0]);
            var flags = ids[1].Split("/");
            InstalledSensorFlags.Add(flags[0]);
            EnabledSensorFlags.Add(flags[1]);
        }
        else
        {
            switch (r.FieldName)
            {
                case "FormatId":
                    // FormatId and Count keep their earlier values when the text is not an
                    // integer.
                    if (!int.TryParse(r.StringValue, out var outVal)) break;
                    FormatId = outVal;
                    break;
                case "Count":
                    if (!int.TryParse(r.StringValue, out var i)) break;
                    Count = i;
                    break;
                default:
                    base.Load(r);
                    break;
            }
        }
    }
}
