/*
 * Declares three XML-serializable enums: OldSensorType, whose one list mixes position names such
 * as Fore and Port with sensor kinds such as Altimeter and GPS, and the separate SensorType and
 * SensorPosition lists. The XmlEnum name on each member fixes its text in XML. Renaming a member
 * in code therefore leaves stored files readable, but changing an XmlEnum name does not. No member
 * sets a number, so each takes its declaration index from zero.
 */
namespace ELREVEX.Infrastructure.Mag.Legacy.SensorsToSensorList
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Values follow declaration order: One is 8 and FluxGateMag is 19. Inserting a member shifts
    /// every later number.
    /// </summary>
    public enum OldSensorType
    {
        [XmlEnum(Name = "Single")]
        Single,
        [XmlEnum(Name = "Fore")]
        Fore,
        [XmlEnum(Name = "Vertical")]
        Vertical,
        [XmlEnum(Name = "Starboard")]
        Starboard,
        [XmlEnum(Name = "Port")]
        Port,
        [XmlEnum(Name = "Aft")]
        Aft,
        [XmlEnum(Name = "Bottom")]
        Bottom,
        [XmlEnum(Name = "Top")]
        Top,
        /// <summary>
        /// In this enum only One through Four have XML text that differs from the C# name: they are
        /// written and read as Mag1 to Mag4.
        /// </summary>
        [XmlEnum(Name = "Mag1")]
        One,
        [XmlEnum(Name = "Mag2")]
        Two,
        [XmlEnum(Name = "Mag3")]
        Three,
        [XmlEnum(Name = "Mag4")]
        Four,
        [XmlEnum(Name = "Altimeter")]
        Altimeter,
        [XmlEnum(Name = "Pressure")]
        Pressure,
        [XmlEnum(Name = "Altimeter2")]
        Altimeter2,
        [XmlEnum(Name = "Pressure2")]
        Pressure2,
        [XmlEnum(Name = "Tilt")]
        Tilt,
        [XmlEnum(Name = "GPS")]
        GPS,
        [XmlEnum(Name = "Imu")]
        Imu,
        [XmlEnum(Name = "FluxGateMag")]
        FluxGateMag,
    }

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
        /// <summary>
        /// Mag and None exist here but not in OldSensorType. None is last, so its value is 7.
        /// </summary>
        [XmlEnum(Name = "Mag")]
        Mag,
        [XmlEnum(Name = "None")]
        None
    }

    /// <summary>
    /// Default is 0, so an unset SensorPosition reads as Default. The list ends at Sixteen, value
    /// 23.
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
        [XmlEnum(Name="Ten")]
        Ten,
        [XmlEnum(Name="Eleven")]
        Eleven,
        [XmlEnum(Name="Twelve")]
        Twelve,
        [XmlEnum(Name="Thirteen")]
        Thirteen,
        [XmlEnum(Name="Fourteen")]
        Fourteen,
        [XmlEnum(Name="Fifteen")]
        Fifteen,
        [XmlEnum(Name="Sixteen")]
        Sixteen,
    }
}
