/*
 * Firmware version reply that turns several forms of version text into a System.Version. Unknown
 * names go to SynRO.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynVersionRO : SynRO, IDeviceRO
{
    public Version FirmwareVersion { get; set; }

    public string FirmwareChecksum { get; set; }

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "FirmwareVersion":
                {
                    // Version can come back in different formats:
                    // 0.0.0 (semver) ToweFish2 and MagArray 3
                    // 440 (eg) ToweFish1 and MagArray 2
                    // 2.0.1 MagArray 1
                    var v = responseField.StringValue ?? string.Empty;
                    // Three-digit text splits into one digit and then two, so "440" gives 4 and
                    // 40.
                    if (v.Length == 3 && int.TryParse(v[..1], out var a) && int.TryParse(v[1..], out var b))
                    {
                        // handle single digit version strings the way we always have ex. 4.40.
                        if (int.TryParse(v, out var val) && val.IsBetween(221, 299))
                        {
                            // Values passing IsBetween(221, 299), such as "250", shift right to
                            // 0.2.50.
                            FirmwareVersion = new Version(0, a, b);
                        }
                        else
                        {
                            // Other three-digit values become a.b.0, so "440" gives 4.40.0.
                            FirmwareVersion = new Version(a, b, 0);
                        }
                    }
                    else if (Version.TryParse(v, out var version))
                    {
                        FirmwareVersion = version;
                    }
                    break;
                }

            // FirmwareChecksum is kept as raw text.
            case "FirmwareChecksum":
                FirmwareChecksum = responseField.StringValue;
                break;
            default:
                base.Load(responseField);
                break;
        }
    }
}
