/*
 * Keeps the unit number from a status reply and passes every other field to the DeviceRO loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class UnitNumberStatusRO : DeviceRO, IDeviceRO
    {
        #region Properties

        public string UnitNumber { get; set; }

        #endregion //Properties

        #region Initialization

        public UnitNumberStatusRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion //Constructors

        #region "IDeviceRO Interface"

        public override void Load( ResponseField r )
        {
            if( r.FieldName == "UnitNumber" )
            {
                // Stored exactly as received: no trimming, and blank text is kept.
                UnitNumber = r.StringValue;
                return;
            }

            base.Load( r );
        }

        #endregion //"IDeviceRO Interface"
    }



}
