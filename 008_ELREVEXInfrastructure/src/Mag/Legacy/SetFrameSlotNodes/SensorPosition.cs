/*
 * Declares a SensorPosition enum with the same members, order and XmlEnum names as the
 * SensorPosition types in ELREVEX.Infrastructure.Mag and in the SensorsToSensorList namespace. The
 * three stay distinct types, so C# will not convert between them implicitly. An integer cast maps
 * each member to its namesake only while all three lists keep the same order. Default is 0 and
 * Sixteen is 23.
 */
namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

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
