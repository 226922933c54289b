/*
 * Termination reply holding only IsOn from OnOffROBase plus SynRO's fields.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn
{
    public class SynNodeTerminatedRO : OnOffROBase
    {
        public SynNodeTerminatedRO()
        {
            ResponseName = GetType().Name;
        }
    }
}
