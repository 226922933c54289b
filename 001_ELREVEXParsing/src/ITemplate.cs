/*
 * A named template whose identifying pattern recognises input and whose Parse builds a response
 * object.
 */
using System.Collections.ObjectModel;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing
{
    public interface ITemplate
    {
        bool IsMatch(string input);
        IDeviceRO Parse(Collection<string> lines);
        string TemplateName { get; set; }
        string IdentifyingPattern { get; set; }
    }
}
