/*
 * Sample-rate reply that parses Rate with Parser.DoubleParse. IsOn falls to OnOffROBase, and
 * SentenceName or NodeId to SynRO.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynSampleRateRO : OnOffROBase, IDeviceRO
{
    public double Rate { get; set; }

    public SynSampleRateRO()
    {
        ResponseName = GetType().Name;
    }

    public override void Load(ResponseField r)
    {
        if (r.FieldName == "Rate")
        {
            Rate = Parser.DoubleParse(r.StringValue);
            return;
        }
        base.Load(r);
    }
}
