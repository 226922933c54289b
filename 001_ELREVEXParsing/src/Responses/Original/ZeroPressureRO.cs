/*
 * Stores the pressure zero level reported after zeroing; every other field goes to the base
 * loader.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class ZeroPressureRO : DeviceRO, IDeviceRO
    {
        public double PressureZeroLevel;

        #region Constructors

        public ZeroPressureRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion


        #region Methods


        public override void Load(ResponseField r)
        {
            // Text that MagCulture cannot read throws FormatException, and null gives 0.
            if (r.FieldName == "PressureZeroLevel")
            {
                // Parsed as a double, so a reply with a fractional part keeps its decimals.
                PressureZeroLevel = Convert.ToDouble(r.StringValue, Utils.MagCulture);
                return;
            }
            
            base.Load(r);
        }

        #endregion
    }
}
