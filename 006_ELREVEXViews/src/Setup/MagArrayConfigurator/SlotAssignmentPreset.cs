/*
 * Serializable pairing of an optional slot id with a node serial number.
 */
using System;

namespace ELREVEX.Views.Setup.MagArrayConfigurator;

[Serializable]
public class SlotAssignmentPreset
{
    public int? SlotId { get; set; }
    public string NodeSerialNumber { get; set; }
}
