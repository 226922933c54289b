/*
 * LED reply that adds nothing to OnOffROBase: IsOn plus SynRO's SentenceName and NodeId.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn
{
    public class SynSetLedRO : OnOffROBase, IDeviceRO
    {
        public SynSetLedRO()
        {
            ResponseName = GetType().Name;
        }
    }
}
