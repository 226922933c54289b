/*
 * Records whether RF is on from the IsRFOn field; every other field goes to the base loader.
 */
using ELREVEX.Infrastructure;

namespace ELREVEX.Parsing.Responses.Original
{
    public class ToggleRfRO : DeviceRO, IDeviceRO
    {
        public ToggleRfRO()
        {
            ResponseName = GetType().Name;
        }

        public bool RF { get; set; }

        public override void Load(ResponseField r)
        {
            if (r.FieldName == "IsRFOn")
            {
                // Parser.BoolParse decides which texts count as on.
                RF = Parser.BoolParse(r.StringValue);
                return;
            }

            base.Load(r);
        }
    }
}
