/*
 * Describes one input column: header, name, requirement, token extraction and parsing.
 */
namespace ELREVEX.Parsing
{
    public interface IColumnDefinition
    {
        string Header { get; }
        string Name { get; }
        bool IsRequired { get; }
        bool Parse(string s);
        string ExtractToken(string line);
    }
}
