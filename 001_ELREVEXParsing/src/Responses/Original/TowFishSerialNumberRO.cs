/*
 * Keeps the tow fish unit number, trimmed, and passes every other field to the DeviceRO loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TowFishSerialNumberRO : DeviceRO, IDeviceRO
    {
        #region Initialization

        public TowFishSerialNumberRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion

        public string UnitNumber { get; set; }

        public override void Load(ResponseField r)
        {
            switch (r.FieldName)
            {
                case "UnitNumber":
                    // Trim strips surrounding whitespace, so " 1234 " is stored as "1234".
                    UnitNumber = r.StringValue.Trim();
                    return;
            }

            base.Load(r);
        }
    }
}
