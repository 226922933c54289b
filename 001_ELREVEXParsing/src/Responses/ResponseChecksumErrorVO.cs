namespace ELREVEX.Parsing.Responses
{
    /// <summary>Indicates an unrecognized response. This condition should not occur.</summary>
    public class ResponseChecksumErrorVO : UnrecognizedResponseRO
    {
        public ResponseChecksumErrorVO()
        {
            ResponseName = GetType().Name;
        }
    }
}
