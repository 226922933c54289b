/*
 * Records one tuning step as two integers, the step number and the field reading; every other
 * field goes to the base loader.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TuningRO : DeviceRO, IDeviceRO
    {
        public int MagneticField;
        public int StepNumber;

        #region Constructors

        public TuningRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion


        #region Methods


        public override void Load(ResponseField r)
        {
            switch (r.FieldName)
            {
                case "StepNumber":
                    // Convert.ToInt32 accepts only whole numbers, so a reading with decimals such
                    // as "48123.5" throws FormatException, and null gives 0.
                    StepNumber = Convert.ToInt32(r.StringValue);
                    return;
                case "MagneticField":
                    MagneticField = Convert.ToInt32(r.StringValue);
                    return;
            }


            base.Load(r);
        }

        #endregion
    }
}
