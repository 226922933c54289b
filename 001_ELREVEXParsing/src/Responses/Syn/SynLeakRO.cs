/*
 * Collects, in order, the value of every field whose name starts with "Id". All other fields,
 * SentenceName included, are silently ignored.
 */
using System.Collections.Generic;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynLeakRO : SynRO, IDeviceRO
{
    public List<string> Ids { get; set; } = new();

    public SynLeakRO()
    {
        ResponseName = GetType().Name;
    }
    public override void Load(ResponseField r)
    {
        if (r.FieldName.StartsWith("Id"))
        {
            Ids.Add(r.StringValue);
        }
    }
}
