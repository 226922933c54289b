/*
 * Reads only fields named "RateString", ignoring all others, and strips the "Hz" suffix before
 * parsing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Templates;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynTerminalSampleRateRO : SynRO, IDeviceRO
{
    public double Rate { get; set; }

    public SynTerminalSampleRateRO()
    {
        ResponseName = GetType().Name;
    }

    public override void LoadFromResponseFields(Collection<ResponseField> responseFields)
    {
        var rateStr = responseFields.Where(rf => rf.FieldName == "RateString");
        
        foreach (var item in rateStr)
        {
            var rate = item.StringValue;
            rate = rate?.Remove(rate.IndexOf("Hz", StringComparison.Ordinal));

            if (double.TryParse(rate, out var result))
            {
                // With several rate fields, the first sets Rate and each later nonzero one divides
                // it, so "10Hz" then "2Hz" gives 5. Any unparseable value sets NaN and stops the
                // loop.
                if (Rate != 0 && result != 0) Rate /= result;
                else Rate = result;
            }
            else
            {
                Rate = double.NaN;
                return;
            }
        }
    }
}
