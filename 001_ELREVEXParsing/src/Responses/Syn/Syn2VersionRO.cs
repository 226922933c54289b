/*
 * SYN 2 version response that adds ProtocolVersion and ProductId to SynVersionRO. Load handles
 * FirmwareVersion itself, so SynVersionRO's three-digit conversion never applies to SYN 2 text.
 */
using System;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Syn;

public class Syn2VersionRO : SynVersionRO, IDeviceRO
{
    public Version ProtocolVersion { get; set; } = new(0,  0);

    public string ProductId { get; set; } = "SYN2";

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "FirmwareVersion":
                // Text that does not parse leaves FirmwareVersion as it was.
                if (Version.TryParse(responseField.StringValue ?? string.Empty, out var v))
                {
                    FirmwareVersion = v;
                }
                break;
            case "ProtocolVersion":
                if (Version.TryParse(responseField.StringValue, out var pv))
                {
                    ProtocolVersion = pv;
                }
                else
                {
                    // Unparseable or missing protocol text falls back to
                    // Protocols.Original.Version instead of keeping 0.0.
                    ProtocolVersion = Protocols.Original.Version;
                }
                break;
            case "ProductId":
                ProductId = responseField.StringValue;
                break;
            default:
                base.Load(responseField);
                break;
        }
    }
}
