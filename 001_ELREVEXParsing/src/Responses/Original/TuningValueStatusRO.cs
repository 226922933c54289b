/*
 * Keeps the tuning value from a status reply; every other field goes to the base loader.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TuningValueStatusRO : DeviceRO, IDeviceRO
    {
        public int TuningValue { get; set; }

        #region Constructors

        public TuningValueStatusRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion


        #region Methods

        public override void Load(ResponseField r)
        {
            if (r.FieldName == "TuningValue")
            {
                // Non-numeric text throws FormatException, and null gives 0.
                TuningValue = Convert.ToInt32(r.StringValue);
                return;
            }

            base.Load(r);
        }

        #endregion
    }
}
