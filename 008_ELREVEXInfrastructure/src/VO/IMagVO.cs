using System.Xml.Linq;

namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// A named magnetometer with its XML structure.
/// </summary>
public interface IMagVO
{
    int ID { get; set; }

    string Name { get; set; }

    XElement Structure { get; set; }
}
