/*
 * Delimited parser that sets up its result objects as a base station reading through the shared
 * helper.
 */
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public abstract class BaseStationDelimitedParser : DelimitedParserBase
    {
        #region Overrides of MagReadingParserBase

        protected override void InitResultObjects()
        {
            BaseStationParserBase.InitBaseStationReading(this);
        }
        #endregion
    }
}
