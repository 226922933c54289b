/*
 * Collects the three transceiver version templates (the MagTemplateList one, SYN 1 and SYN 2) and
 * stamps each with the given protocol. Both TxcvrSyn template lists append this same set.
 */
using System.Collections.Generic;
using Templates = System.Collections.Generic.List<ELREVEX.Parsing.Template>;
using Protocol = ELREVEX.Infrastructure.Mag.Protocol;

namespace ELREVEX.Parsing.Templates;

public class TxcvrVersionTemplates
{
    public static List<Template> GetTemplates(Protocol protocol)
    {
        var ret = new List<Template>
        {
            MagTemplateList.SetTxcvrVersionTemplate(),
            TxcvrSyn1TemplateList.SetSyn1VersionResponseTemplate(),
            TxcvrSyn2TemplateList.SetSyn2TxcvrVersionResponseTemplate()
        };

        foreach (var v in ret)
        {
            v.Protocol = protocol;
        }

        return ret;
    }
}
