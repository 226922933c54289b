/*
 * GPX version and read-mode choices; explicit zeros make V1_1 and Compatibility the defaults.
 */
namespace RolandK.Formats.Gpx
{
    using System.Xml.Serialization;

    public enum GpxVersion
    {
        V1_1 = 0,
        V1_0 = 1,
    }

    public enum GpxFileDeserializationMethod
    {
        Compatibility = 0,
        OnlyGpx1_1 = 1,
    }

}
