
/*
 * Wraps a single magnetometer response string in a settable property.
 */
namespace ELREVEX.Infrastructure.VO
{
    public class MagResponseStringVO
    {
        #region Properties

        public string MagResponseString { get; set; }
        #endregion
    }
}
