namespace ELREVEX.Infrastructure.Mag
{
    using System.Xml.Serialization;

    /// <summary>
    /// Earlier sensor position names, kept so that files using these XML names still load.
    /// </summary>
    public enum OldSensorType
    {
        /// <summary>
        /// Single sensor position.
        /// </summary>
        [XmlEnum(Name = "Single")]
        Single,

        /// <summary>
        /// Fore, Aft, Port and Starboard are fore-aft and side positions used for gradients.
        /// </summary>
        [XmlEnum(Name = "Fore")]
        Fore,

        /// <summary>
        /// Vertical, Top and Bottom are positions for vertical gradients.
        /// </summary>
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
        /// Generic Mag 1 position.
        /// </summary>
        [XmlEnum(Name = "Mag1")]
        One,

        /// <summary>
        /// Generic Mag 2 position.
        /// </summary>
        [XmlEnum(Name = "Mag2")]
        Two,

        /// <summary>
        /// Generic Mag 3 position.
        /// </summary>
        [XmlEnum(Name = "Mag3")]
        Three,

        /// <summary>
        /// Generic Mag 4 position.
        /// </summary>
        [XmlEnum(Name = "Mag4")]
        Four,

        /// <summary>
        /// The numbered entries stand for a second sensor of the same kind.
        /// </summary>
        [XmlEnum(Name = "Altimeter")]
        Altimeter,

        [XmlEnum(Name = "Pressure")]
        Pressure,

        [XmlEnum(Name = "Altimeter2")]
        Altimeter2,

        [XmlEnum(Name = "Pressure2")]
        Pressure2,

        /// <summary>
        /// Tilt reading.
        /// </summary>
        [XmlEnum(Name = "Tilt")]
        Tilt,

        /// <summary>
        /// GPS sensor position.
        /// </summary>
        [XmlEnum(Name = "GPS")]
        GPS,

        /// <summary>
        /// Magnetic and heading orientation.
        /// </summary>
        [XmlEnum(Name = "Imu")]
        Imu,

        /// <summary>
        /// VectorMag specific - vector field readings.
        /// </summary>
        [XmlEnum(Name = "FluxGateMag")]
        FluxGateMag
    }
}
