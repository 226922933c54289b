/*
 * Builds the template list used to recognize SYN 1 transceiver reply lines. Each Template pairs an
 * identifying regex with a fresh response object and the ordered field names that response's Load
 * understands. GetTemplates combines this file's status and time templates with MagTemplateList's
 * original transceiver templates and the shared version templates, stamping each with the caller's
 * protocol. SetSyn1VersionResponseTemplate is public so that TxcvrVersionTemplates can include it.
 */
using System.Collections.Generic;
using Templates = System.Collections.Generic.List<ELREVEX.Parsing.Template>;
using Protocol = ELREVEX.Infrastructure.Mag.Protocol;
using SynVersionRO = ELREVEX.Parsing.Responses.Syn.SynVersionRO;
using SynPowerAndGpsStatusRO = ELREVEX.Parsing.Responses.Transceiver.SynPowerAndGpsStatusRO;
using SynTimeRO = ELREVEX.Parsing.Responses.Syn.SynTimeRO;

namespace ELREVEX.Parsing.Templates;

public class TxcvrSyn1TemplateList
{
    public static List<Template> GetTemplates(Protocol protocol)
    {
        var ret = new List<Template>
        {
            SetTxcrStatusResponseTemplate(),
            SetSyn1TimeTemplate()
        }; // create a new list that we will build up and ultimately return.

        ret.AddRange(MagTemplateList.GetOriginalTxcvrTemplates());

        // This loop stamps the original templates as well as the two built here. The version
        // templates are appended afterwards because TxcvrVersionTemplates stamps them itself.
        foreach (var template in ret)
        {
            template.Protocol = protocol;
        }

        ret.AddRange(TxcvrVersionTemplates.GetTemplates(protocol));

        return ret;
    }


    /// <summary>
    /// The time field matches YY/JJJ/hh:mm:ss.t or YY.JJJ/hh:mm:ss.t, with a single digit after the
    /// seconds dot, and is read by SynTimeRO.ConvertDateStringToDateTime.
    /// </summary>
    private static Template SetSyn1TimeTemplate()
    {
        // A SYN 1 time line has a single SyncStatus digit after "0,", as in
        // "#time,0,1,23/045/12:34:56.7", which gives four comma-separated parts for the four
        // fields in order. Each field name must equal a case label in SynTimeRO.Load or
        // SynRO.Load, or DeviceRO.Load throws.
        return new Template(new SynTimeRO())
        {
            TemplateName = "SYN 1.4 Time Template",
            IsDelimited = true,
            HasChecksum = false,
            ChecksumStart = 0,
            IdentifyingPattern = @"^\#time,0,\d,\d*[.\/]\d*\/\d*:\d*:\d*\.\d$", // used for autodetection of a template.
            FieldDelimiters = new[] { "," },
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("SyncStatus", typeof(string).ToString(), false),
                new("Time", typeof(System.DateTime).ToString(), false),
            }
        };
    }

    private static Template SetTxcrStatusResponseTemplate()
    {
        // The pattern allows eight comma-separated parts, one per field. Voltage and Power may
        // carry a sign and decimals, while Current and the last three parts are digits only.
        return new Template(new SynPowerAndGpsStatusRO())
        {
            TemplateName = "SYN 1 Transceiver Status Response",
            IsDelimited = true,
            FieldDelimiters = new[] { "," },
            IdentifyingPattern = @"^\#stat,0,[-+]?[0-9]+\.?[0-9]*,\d*,[-+]?[0-9]+\.?[0-9]*,\d*,\d*,\d*$",
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("Voltage", typeof(double).ToString(), false),
                new("Current", typeof(double).ToString(), false),
                new("Power", typeof(double).ToString(), false),
                new("HasGps", typeof(bool).ToString(), false),
                new("HasLock", typeof(bool).ToString(), false),
                new("SyncPrecision", typeof(int).ToString(), false)
            }
        };
    }

    public static Template SetSyn1VersionResponseTemplate()
    {
        // The third part is digits only, like "440", which SynVersionRO converts, so a dotted
        // version such as "1.0.0" cannot match. Everything after the next comma, commas included,
        // is accepted.
        return new Template(new SynVersionRO())
        {
            TemplateName = "Txcvr SYN Version Response",
            IsDelimited = true,
            FieldDelimiters = new[] { "," },
            IdentifyingPattern = @"^\#fver,0,\d*,.*$",
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("FirmwareVersion", typeof(string).ToString(), false),
                new("FirmwareChecksum", typeof(string).ToString(), false)
            }
        };
    }
}
