/*
 * Base class for device response objects. LoadFromResponseFields passes each parsed field, in
 * collection order, to the virtual Load. Subclasses match the field name and pass names they don't
 * know to their base, ending in DeviceRO.Load, which throws. The constructor sets ResponseName to
 * the runtime type's name.
 */
using System;
using System.Collections.ObjectModel;

namespace ELREVEX.Parsing.Responses
{
    /// <summary>Device Response Object</summary>
    public abstract class DeviceRO : IDeviceRO
    {
        public static void ThrowBadFieldValueException(string fieldName)
        {
            throw new Exception($"Unexpected value in response fields for {fieldName}.");
        }

        protected DeviceRO()
        {
            ResponseName = GetType().Name;
        }

        public string ResponseName { get; set; }

        public virtual void LoadFromResponseFields(Collection<ResponseField> responseFields)
        {
            try
            {
                foreach (var rf in responseFields)
                {
                    Load(rf);
                }
            }
            catch (Exception ex)
            {
                // Any failure from a field is rethrown with the response name in the message and
                // the original exception kept as the inner exception.
                throw new Exception($"{nameof(this.LoadFromResponseFields)}() could not load {ResponseName}" +
                    $" from fields. ", ex);
            }
        }

        public virtual void Load(ResponseField responseField)
        {
            var fieldName = responseField.FieldName; //used to debug
            throw new Exception($"Unexpected fieldname in fields for " + ResponseName);
        }

        /// <summary>Time this response packet was issued to BOB.</summary>
        public DateTime TimeReceived { get; set; }
    }
}
