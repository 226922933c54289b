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
            if (r.FieldName == "PressureZeroLevel")
            {
                // Parsed as an integer and widened to double, so a reply with a fractional part
                // throws.
                PressureZeroLevel = Convert.ToInt32(r.StringValue);
                return;
            }
            
            base.Load(r);
        }

        #endregion
    }
}
