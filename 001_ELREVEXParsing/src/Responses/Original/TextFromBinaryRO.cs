/*
 * Keeps the unit number from a text-from-binary reply and passes every other field to the DeviceRO
 * loader.
 */
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TextFromBinaryRO : DeviceRO, IDeviceRO
    {
        #region Initialization

        public TextFromBinaryRO()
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
                    // Stored as received, without the Trim applied to tow fish serial numbers.
                    UnitNumber = r.StringValue;
                    return;
            }

            base.Load(r);
        }
    }
}
