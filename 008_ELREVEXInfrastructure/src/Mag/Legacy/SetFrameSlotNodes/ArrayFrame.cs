/*
 * Defines a serializable frame type that lists named slots, each tagged with a SensorPosition,
 * plus three static sample frames and a lazily filled static Presets list that gathers them.
 * Equality and hashing rest only on Id, so two frames with the same Id (other than -1) compare
 * equal whatever their names or slots.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes;

[Serializable]
public class ArrayFrame
{
    private static List<ArrayFrame> _presets;
    /// <summary>
    /// -1 means no preset id, and Equals refuses to match a frame that carries it.
    /// </summary>
    public int Id { get; set; } = -1;
    public string Name { get; set; }

    [XmlIgnore]
    public static List<ArrayFrame> Presets
    {
        // The first read builds the list from the three static frames, which the type initializer
        // has already created. Assigning null makes the next read rebuild it.
        get => _presets ?? (_presets = LoadPresets());
        set => _presets = value;
    }

    public List<Slot> Slots { get; set; } = new List<Slot>();

    private static List<ArrayFrame> LoadPresets()
    {
        return new List<ArrayFrame>
        {
            SingleNodeFrame,
            GradFrame,
            MMFrame
        };
    }

    public override bool Equals(object obj)
    {
        var frame = obj as ArrayFrame;
        // Only the other frame's Id is tested against -1, but the Ids must also be equal, so a
        // frame left at -1 equals nothing, not even itself.
        return (frame != null) && ((frame.Id != -1) && (frame.Id == Id));
    }

    public override int GetHashCode() => Id.GetHashCode();

    [XmlIgnore]
    public static ArrayFrame SingleNodeFrame { get; } = new ArrayFrame
    {
        Id = 1,
        Name = "Single Node",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0) { Name = "A", Position = SensorPosition.A },
        }
    };

    [XmlIgnore]
    public static ArrayFrame GradFrame { get; } = new ArrayFrame
    {
        Id = 2,
        Name = "2-Node",
        Slots = new List<Slot>
        {
            new Slot(0.75f, -5, 0.0f) { Name = "A", Position = SensorPosition.A },
            new Slot(-0.75f, -5, 0.0f) { Name = "B", Position = SensorPosition.B },
        }
    };

    /// <summary>
    /// The first slot coordinates step 1.5, 0.5, 0, -0.5, -1.5, symmetric about zero.
    /// </summary>
    [XmlIgnore]
    public static ArrayFrame MMFrame { get; } = new ArrayFrame
    {
        Id = 3,
        Name = "5-Node",
        Slots = new List<Slot>
        {
            new Slot(1.5f, -6.3f, 0.0f) { Name = "A", Position = SensorPosition.A },
            new Slot(0.5f, -6.3f, 0.0f) { Name = "B", Position = SensorPosition.B },
            new Slot(0, -6.3f, 0.0f) { Name = "C", Position = SensorPosition.C },
            new Slot(-0.5f, -6.3f, 0.0f) { Name = "D", Position = SensorPosition.D },
            new Slot(-1.5f, -6.3f, 0.0f) { Name = "E", Position = SensorPosition.E },
        }
    };
}
