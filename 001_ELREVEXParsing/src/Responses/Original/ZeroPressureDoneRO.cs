/*
 * Marks a finished pressure zeroing. LoadFromResponseFields is overridden to do nothing, so
 * whatever fields arrive are ignored and only the ResponseName set in the constructor carries
 * information.
 */
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class ZeroPressureDoneRO : DeviceRO, IDeviceRO
    {
        #region Initialization

        public ZeroPressureDoneRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion //Initiualization

        #region Overriden Methods

        /// <summary>
        /// Always empty response
        /// </summary>
        /// <param name="responseFields"></param>
        public override void LoadFromResponseFields( Collection<ResponseField> responseFields )
        {
            // Always empty response
        }

        #endregion //Overriden Methods
    }
}
