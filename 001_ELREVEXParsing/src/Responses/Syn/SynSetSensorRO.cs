/*
 * Overrides LoadFromResponseFields, so DeviceRO's exception wrapping is skipped and errors from
 * SynRO or DeviceRO.Load escape unwrapped.
 */
using System.Collections.ObjectModel;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynSetSensorRO : SynRO, IDeviceRO
{
    public bool IsPresent { get; set; }
    public bool IsOn { get; set; }

    public SynSetSensorRO()
    {
        ResponseName = GetType().Name;
    }

    public override void LoadFromResponseFields(Collection<ResponseField> responseFields)
    {
        foreach (var rf in responseFields)
        {
            switch (rf.FieldName)
            {
                case "IsPresent":
                    IsPresent = rf.StringValue == "1";
                    break;
                // The device field "IsSet" is stored as IsOn. Both flags are true only for exactly
                // "1", and other names go to SynRO.
                case "IsSet":
                    IsOn = rf.StringValue == "1";
                    break;
                default:
                    base.Load(rf);
                    break;
            }
        }
    }
}
