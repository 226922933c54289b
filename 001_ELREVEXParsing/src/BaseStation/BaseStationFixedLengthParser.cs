/*
 * Fixed-length parser that sets up its result objects as a base station reading via the shared
 * helper.
 */
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public abstract class BaseStationFixedLengthParser : FixedLengthParserBase
    {
        #region Overrides of MagReadingParserBase

        protected override void InitResultObjects()
        {
            BaseStationParserBase.InitBaseStationReading(this);
        }
        #endregion
    }
}
