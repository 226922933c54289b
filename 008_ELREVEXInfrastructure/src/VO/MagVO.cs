using System.Xml.Linq;

namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// A named magnetometer with its XML structure. ID defaults to -1 when built for a new object.
/// </summary>
public class MagVO : IMagVO
{
    public int ID { get; set; }

    // The name of this magnetometer
    public string Name { get; set; }

    // The xml structure of this magnetometer
    public XElement Structure { get; set; }

    /// <summary>
    /// empty object
    /// </summary>
    public MagVO()
    {
    }

    /// <summary>
    /// Use this for new objects
    /// </summary>
    public MagVO(string name, XElement structure, int id = -1)
    {
        // An id of -1 marks an object that has not been stored yet.
        ID = id;
        Name = name;
        Structure = structure;
    }

}
