/*
 * Cycling state response with public fields IsOn and SampleRate. Unknown names fall to
 * DeviceRO.Load and throw.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Original
{
    public class CyclingRO : DeviceRO, IDeviceRO
    {
        public bool IsOn;
        public double SampleRate;

        public CyclingRO()
        {
            ResponseName = GetType().Name;
        }
        public override void Load(ResponseField responseField)
        {
            switch (responseField.FieldName)
            {
                case "IsOn":
                    // IsOn is false for "off" or "stop" in any letter case and for "0" or empty
                    // text, and true otherwise: "ON" or "1" gives true, while "Stop" gives false.
                    IsOn = (responseField.StringValue.ToLower() != "off"
                        && responseField.StringValue != "0"
                        && responseField.StringValue.ToLower() != "stop"
                        && !string.IsNullOrEmpty(responseField.StringValue));
                    break;
                case "SampleRate":
                    SampleRate = Parser.DoubleParse(responseField.StringValue);
                    break;
                default:
                    base.Load(responseField);
                    break;
            }
        }
    }
}
