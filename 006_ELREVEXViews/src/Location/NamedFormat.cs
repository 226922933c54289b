/*
 * Immutable id, short name and full name shared by location and angle formats; the code compares
 * instances by reference.
 */
namespace ELREVEX.Views.Location;

public class NamedFormat
{
    public NamedFormat(int id, string shortName, string name)
    {
        Id = id;
        ShortName = shortName;
        Name = name;
    }

    public int Id { get; }
    public string ShortName { get; }
    public string Name { get; }
}
