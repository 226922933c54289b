/*
 * Response with no data. Load ignores every field, so loading never throws, and the ResponseName
 * declared here hides DeviceRO's property.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Original
{
    public class CouldNotFindTowfishRO : DeviceRO, IDeviceRO
    {
        public CouldNotFindTowfishRO()
        {
            ResponseName = GetType().Name;
        }

        new public string ResponseName { get; set; }

        public override void Load(ResponseField r)
        {
            
        }
    }
}
