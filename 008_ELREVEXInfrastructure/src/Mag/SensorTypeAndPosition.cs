/*
 * Declares the SensorType and SensorPosition enums of the Mag namespace. Each is serialized to XML
 * under the text in its XmlEnum attribute rather than the member name, though here every pair
 * matches. Members take numbers from declaration order, starting at zero.
 */
namespace ELREVEX.Infrastructure.Mag
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    /// <summary>
    /// None is last with value 7, so default(SensorType) is Altimeter, not None. Code that needs an
    /// unset marker must assign None explicitly.
    /// </summary>
    public enum SensorType
    {
        [XmlEnum(Name = "Altimeter")]
        Altimeter,
        [XmlEnum(Name = "Pressure")]
        Pressure,
        [XmlEnum(Name = "Tilt")]
        Tilt,
        [XmlEnum(Name = "GPS")]
        GPS,
        [XmlEnum(Name = "Imu")]
        Imu,
        [XmlEnum(Name = "FluxGateMag")]
        FluxGateMag,
        [XmlEnum(Name = "Mag")]
        Mag,
        [XmlEnum(Name = "None")]
        None
    }

    /// <summary>
    /// This enum has the same members and XML text as the legacy SensorPosition enums. Keeping the
    /// order identical keeps the integer values equal; for example, Seven is 14 in each.
    /// </summary>
    [Serializable]
    public enum SensorPosition
    {
        [XmlEnum(Name = "Default")]
        Default,
        [XmlEnum(Name = "Starboard")]
        Starboard,
        [XmlEnum(Name = "Port")]
        Port,
        [XmlEnum(Name = "Fore")]
        Fore,
        [XmlEnum(Name = "Aft")]
        Aft,
        [XmlEnum(Name = "Vertical")]
        Vertical,
        [XmlEnum(Name = "Top")]
        Top,
        [XmlEnum(Name = "Bottom")]
        Bottom,
        [XmlEnum(Name = "A")]
        A,
        [XmlEnum(Name = "B")]
        B,
        [XmlEnum(Name = "C")]
        C,
        [XmlEnum(Name = "D")]
        D,
        [XmlEnum(Name = "E")]
        E,
        [XmlEnum(Name = "F")]
        F,
        [XmlEnum(Name = "Seven")]
        Seven,
        [XmlEnum(Name = "Eight")]
        Eight,
        [XmlEnum(Name = "Nine")]
        Nine,
        [XmlEnum(Name = "Ten")]
        Ten,
        [XmlEnum(Name = "Eleven")]
        Eleven,
        [XmlEnum(Name = "Twelve")]
        Twelve,
        [XmlEnum(Name = "Thirteen")]
        Thirteen,
        [XmlEnum(Name = "Fourteen")]
        Fourteen,
        [XmlEnum(Name = "Fifteen")]
        Fifteen,
        [XmlEnum(Name = "Sixteen")]
        Sixteen,
    }

}
