/*
 * Builds the template list for SYN 2 transceiver replies: status, time and GPS templates built
 * here and stamped with the caller's protocol, followed by the shared version templates from
 * TxcvrVersionTemplates. Each Template pairs a regex that picks out a reply line with a fresh
 * response object whose Load accepts the listed field names. SetSyn2TxcvrVersionResponseTemplate
 * is public because TxcvrVersionTemplates builds the SYN 2 version template through it.
 */
using System.Collections.Generic;
using Templates = System.Collections.Generic.List<ELREVEX.Parsing.Template>;
using Protocol = ELREVEX.Infrastructure.Mag.Protocol;
using Syn2VersionRO = ELREVEX.Parsing.Responses.Syn.Syn2VersionRO;
using SynTxcvrGpsStatusRO = ELREVEX.Parsing.Responses.Transceiver.SynTxcvrGpsStatusRO;
using SynStatusRO = ELREVEX.Parsing.Responses.Syn.SynStatusRO;
using Syn2TimeRO = ELREVEX.Parsing.Responses.Syn.Syn2TimeRO;

namespace ELREVEX.Parsing.Templates;

public class TxcvrSyn2TemplateList
{
    public static List<Template> GetTemplates(Protocol protocol)
    {
        var ret = new List<Template>
        {
            SetSyn2TxcvrStatusTemplate(),
            SetSyn2TimeTemplate(),
            SetSyn2TxcvrGpsSyncTemplate()
        }; // create a new list that we will build up and ultimately return.

        // Only the three local templates are stamped here; the appended version templates come
        // back already stamped with the same protocol.
        foreach (var template in ret)
        {
            template.Protocol = protocol;
        }

        ret.AddRange(TxcvrVersionTemplates.GetTemplates(protocol));

        return ret;
    }

    public static Template SetSyn2TxcvrVersionResponseTemplate()
    {
        // Both the third part and the last part must be three dotted numbers, as in
        // "#fver,0,1.2.3,ABCD,2.0.0". The middle .* may itself contain commas, and Syn2VersionRO
        // maps the last part to ProtocolVersion.
        return new Template(new Syn2VersionRO())
        {
            TemplateName = "Txcvr SYN2 Version Response",
            IsDelimited = true,
            FieldDelimiters = new[] { "," },
            IdentifyingPattern = @"^\#fver,0,\d+\.\d+\.\d+,.*,\d+\.\d+\.\d+$",
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("FirmwareVersion", typeof(System.Version).ToString(), false), // e.g. 1.0.0
                new("FirmwareChecksum", typeof(string).ToString(), false),
                new("ProtocolVersion", typeof(System.Version).ToString(), false)
            }
        };
    }

    private static Template SetSyn2TimeTemplate()
    {
        // Time is a six-digit YYMMDD date, a '/', then the clock, as in
        // "#time,0,230214/12:34:56.7". With no SyncStatus part there are three fields, and a SYN 1
        // line fails here because its third part is a single digit followed by a comma.
        return new Template(new Syn2TimeRO())
        {
            TemplateName = "SYN 2.0 Time Template",
            IsDelimited = true,
            HasChecksum = false,
            ChecksumStart = 0,
            IdentifyingPattern = @"^\#time,0,\d{2}\d{2}\d{2}/\d*:\d*:\d*\.\d$", // used for autodetection of a template.
            FieldDelimiters = new[] { "," },
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("Time", typeof(System.DateTime).ToString(), false),
            }
        };
    }

    private static Template SetSyn2TxcvrGpsSyncTemplate()
    {
        // Seven comma-separated digit parts map to the seven fields in order, with the raw output
        // flag before the processed one. SynTxcvrGpsStatusRO derives both IsLocked and HasGps from
        // Status.
        return new Template(new SynTxcvrGpsStatusRO())
        {
            TemplateName = "SYN Transceiver Gps Status Response",
            IsDelimited = true,
            FieldDelimiters = new[] { "," },
            IdentifyingPattern = @"^\#gpos,0,\d*,\d*,\d*,\d*,\d*$",
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("RawOutputEnabled", typeof(bool).ToString(), false),
                new("ProcessedOutputEnabled", typeof(bool).ToString(), false),
                new("GpsType", typeof(int).ToString(), false),
                new("Status", typeof(int).ToString(), false),
                new("SyncPrecision", typeof(int).ToString(), false)
            }
        };
    }

    private static Template SetSyn2TxcvrStatusTemplate()
    {
        // Only five parts are allowed, ending with Voltage, Current and Power, so the $ anchor
        // stops an eight-part SYN 1 status line from matching this pattern.
        return new Template(new SynStatusRO())
        {
            TemplateName = "SYN 2 Transceiver Status Response",
            IsDelimited = true,
            FieldDelimiters = new[] { "," },
            IdentifyingPattern = @"^\#stat,0,[-+]?[0-9]+\.?[0-9]*,\d*,[-+]?[0-9]+\.?[0-9]*$",
            TemplateFields = new List<TemplateField>
            {
                new("SentenceName", typeof(string).ToString(), false),
                new("NodeId", typeof(string).ToString(), false),
                new("Voltage", typeof(double).ToString(), false),
                new("Current", typeof(double).ToString(), false),
                new("Power", typeof(double).ToString(), false)
            }
        };
    }
}
