/*
 * Holds one named value as text together with its type name, such as "double" or "bool"; the
 * parameterless constructor leaves all three null, and the debugger shows FieldName:StringValue.
 */
using System.Diagnostics;

namespace ELREVEX.Parsing
{
    [DebuggerDisplay("{" + nameof(FieldName) + "}:{" + nameof(StringValue) + "}")]
    public class ResponseField
    {
        public ResponseField()
        {

        }

        public ResponseField(string fieldName, string dataType, string stringValue)
        {
            FieldName = fieldName;
            DataType = dataType;
            StringValue = stringValue;
        }

        public string FieldName { get; set; }

        public string DataType { get; set; }

        public string StringValue { get; set; }
    }
}
