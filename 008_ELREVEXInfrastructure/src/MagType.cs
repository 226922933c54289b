namespace ELREVEX.Infrastructure
{
    using System.Xml.Serialization;

    /// <summary>
    /// Type of SeaSPY magnetic array.
    /// </summary>
    public enum MagType
    {
        /// <summary>
        /// <para>Mag types are different things.</para>
        /// <para>Groups of sensors that slot into the SeaSPYEssentials, SeaSPYAdditionals Magframes and potentially, VectorMags.</para>
        /// <para>They provide Fields, GPS, and environmental data.</para>
        /// </summary>
        [XmlEnum(Name = "SeaSPY")]
        SeaSPY,

        /// <summary>
        /// Sea Spy Magnetometer or Gradiometer with new line locator functions
        /// </summary>
        [XmlEnum(Name = "SeaQuest")]
        SeaQuest,

        /// <summary>
        /// <para>Typically used in hydrographic surveys. No GPS onboard. Subsea.FreeWheel not compatible.</para>
        /// <para>4 slots for 8 sensors. Binary protocol at 9600.</para>
        /// </summary>
        [XmlEnum(Name = "PodArray")]
        PodArray,

        /// <summary>
        /// Advanced optical configuration built from SeaSPY and VectorNav parts.
        /// </summary>
        [XmlEnum(Name = "VectorMag")]
        VectorMag,
        /// <summary>
        /// Gradiometer Mag
        /// </summary>
        [XmlEnum(Name = "Gradiometer")]
        Gradiometer,
        /// <summary>
        /// New Mag supporting 8 sensors
        /// </summary>
        [XmlEnum(Name = "SeaQuest2")]
        SeaQuest2

    }
}
