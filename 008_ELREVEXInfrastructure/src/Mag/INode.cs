namespace ELREVEX.Infrastructure.Mag
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Describes a sensor node in a mag array: its serial number, name, enabled sensor types,
    /// master and online flags, and assigned slot.
    /// </summary>
    public interface INode 
    {
        string SerialNumber { get; set; }
        string Name { get; set; }
        IEnumerable<SensorType> EnabledSensorTypes { get; }
        bool IsMaster { get; set; }
        bool IsOnline { get; set; }
        Slot Slot { get; set; }
    }
}
