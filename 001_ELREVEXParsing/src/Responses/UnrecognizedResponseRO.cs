/*
 * Its empty LoadFromResponseFields ignores every field and never throws. Line, ErrorMessage and
 * MatchedTemplate are not filled by loading, and ResponseChecksumErrorVO inherits this behavior.
 */
using System.Collections.ObjectModel;

namespace ELREVEX.Parsing.Responses
{
    public class UnrecognizedResponseRO : DeviceRO, IDeviceRO
    {
        public string Line { get; set; }

        /// <summary> Provides an explanation of the error </summary>
        public string ErrorMessage { get; set; }

        public string MatchedTemplate { get; set; }

        public UnrecognizedResponseRO() : base()
        {
            ResponseName = GetType().Name;
        }

        public override void LoadFromResponseFields(Collection<ResponseField> responseFields)
        {
        }
    }
}
