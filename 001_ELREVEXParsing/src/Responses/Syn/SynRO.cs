/*
 * Common SYN base whose Load maps SentenceName and NodeId. Every subclass sends the names it
 * doesn't handle here, so unknown names reach DeviceRO.Load and throw.
 */
namespace ELREVEX.Parsing.Responses.Syn {
  /// <summary>Base response for all SYN responses</summary>
  public class SynRO : DeviceRO {
    public string SentenceName { get; set; }
    public string NodeId { get; set; }

    public override void Load(ResponseField r) {
      switch (r.FieldName) {
        case "SentenceName":
          SentenceName = r.StringValue;
          break;
        case "NodeId":
          NodeId = r.StringValue;
          break;
        default:
          base.Load(r);
          break;
      }
    }
  }
}
