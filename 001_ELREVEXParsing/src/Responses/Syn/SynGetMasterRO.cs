/*
 * Adds nothing to SynRO; only SentenceName and NodeId load without throwing.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynGetMasterRO : SynRO, IDeviceRO
{
    public SynGetMasterRO()
    {
        ResponseName = GetType().Name;
    }
}
