/*
 * Data-format reply that maps SentenceName, Id and FormatId. A field named "NodeId" still reaches
 * SynRO through the default case.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynDataFormatRO : SynRO, IDeviceRO
{
    public SynDataFormatRO()
    {
        ResponseName = GetType().Name;
    }

    public int FormatId { get; set; }

    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "SentenceName":
                SentenceName = responseField.StringValue;
                break;
            case "Id":
                // The device field is named "Id" here, so it is mapped to NodeId explicitly.
                NodeId = responseField.StringValue;
                break;
            case "FormatId":
                // Non-numeric text gives 0 instead of throwing.
                FormatId = int.TryParse(responseField.StringValue, out var id) ? id : 0;
                break;
            default:
                base.Load(responseField);
                break;
        }
    }
}
