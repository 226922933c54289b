/*
 * Pairs a device response object with a collection of response fields.
 */
using System.Collections.ObjectModel;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing
{
    public interface IDeviceResponse
    {
        IDeviceRO DevRO { get; set; }
        Collection<ResponseField> ResponseFieldList { get; set; }
    }
}
