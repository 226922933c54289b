/*
 * Describes sensor mounting frames as lists of slots with positions and integer ids, along with a
 * catalogue of static preset frames keyed by PresetId. The presets are single shared instances,
 * and SetSlotOffset changes a slot in place, so applying it to a preset affects every holder of
 * that preset; Clone gives a separate copy made by an XML round trip. Equality and hash code use
 * PresetId only, so a clone or a deserialized frame compares equal to the preset it came from.
 * Slot ids are reused across presets for the same role (1 Starboard, 2 Port, 3 Fore, 4 Aft, 5
 * Vertical, 0 Center), and the slot numbers of the LegacyPreset sensors match these ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes;

[Serializable]
public class Frame
{
    /// <summary>
    /// -1 marks a frame with no preset, and Equals never matches a frame carrying it. The Legacy
    /// frames below set no PresetId, so they keep this value.
    /// </summary>
    public int PresetId { get; set; } = -1;
    public string Description { get; set; }

    public List<Slot> Slots { get; set; } = new List<Slot>();

    public string Name { get; set; }
    /// <summary>
    /// This is separate from PresetId. The presets here never set it, so they keep 0, and it plays
    /// no part in equality.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Deep copy through XmlSerializer: writing this frame to memory and reading it back yields new
    /// Frame and Slot objects, so edits to the copy's slots leave the original alone. Only members
    /// that XmlSerializer writes are carried over. The static presets are XmlIgnore and are not
    /// part of the output.
    /// </summary>
    public Frame Clone()
    {
        var stream = new System.IO.MemoryStream();
        var xserl = new System.Xml.Serialization.XmlSerializer(typeof(Frame));
        xserl.Serialize(stream, this);
        // Rewinds the stream. Without this, Deserialize would start reading at the end of the
        // written data.
        stream.Position = 0;
        return (Frame)xserl.Deserialize(stream);
    }

    /// <summary>
    /// PresetId 0 is not -1, so this frame equals any frame whose PresetId is 0.
    /// </summary>
    [XmlIgnore] public static Frame NoFrame { get; } = new Frame
    {
        PresetId = 0,
        Name = "No Frame",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0) { Name = "", Id = 0 },
        }
    };

    [XmlIgnore]
    public static Frame Synapse1 { get; } = new Frame
    {
        PresetId = 1,
        Name = "Single Node",
        Description = "Single Node frame used for synapse",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0) { Name = "A", Id = 8 },
        }
    };

    /// <summary>
    /// The two slots sit at 0.75 and -0.75 on the first coordinate, 1.5 apart, and share 5 on the
    /// second.
    /// </summary>
    [XmlIgnore]
    public static Frame Synapse2 { get; } = new Frame
    {
        PresetId = 2,
        Name = "2-Node",
        Description = "Two node frame used for synapse, or explorer horizontal gradiometer.",
        Slots = new List<Slot>
        {
            new Slot(0.75f, 5, 0.0f) { Name = "A", Id = 8 },
            new Slot(-0.75f, 5, 0.0f) { Name = "B", Id = 9 }
        }
    };

    [XmlIgnore]
    public static Frame Synapse5 { get; } = new Frame
    {
        PresetId = 3,
        Name = "5-Node",
        Description = "Five node frame used for synapse.",
        Slots = new List<Slot>
        {
            new Slot(1.5f, 6.3f, 0.0f) { Name = "A", Id = 8 },
            new Slot(0.5f, 6.3f, 0.0f) { Name = "B", Id = 9 },
            new Slot(0, 6.3f, 0.0f) { Name = "C", Id = 10 },
            new Slot(-0.5f, 6.3f, 0.0f) { Name = "D", Id = 11 },
            new Slot(-1.5f, 6.3f, 0.0f) { Name = "E", Id = 12 },
        }
    };

    /// <summary>
    /// Finds the first slot whose Id equals slotId and replaces its Offset. If no slot matches,
    /// nothing happens and no error is raised. With duplicate slot ids, only the first one is
    /// changed. The slot is changed in place, so on a static preset the change is shared.
    /// </summary>
    public void SetSlotOffset(int slotId, Offset3D offset)
    {
        var target = Slots.FirstOrDefault(s => s.Id == slotId);
        if (target != null)
        {
            target.Offset = offset;
        }
    }

    public override bool Equals(object obj)
    {
        var frame = obj as Frame;
        // Returns true only when the other object is a Frame whose PresetId is not -1 and equals
        // this one. Name, description and slots are ignored, so an edited clone still equals its
        // preset.
        return (frame != null) && ((frame.PresetId != -1) && (frame.PresetId == PresetId));
    }

    /// <summary>
    /// Hashes the same field that Equals compares, so equal frames give equal hash codes.
    /// </summary>
    public override int GetHashCode() => PresetId.GetHashCode();

    [XmlIgnore]
    public static Frame SeaSpy { get; } = new Frame
    {
        PresetId = 4,
        Name = "SeaSpy",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0) { Name = "", ShortName = "", Id = 0 }
        }
    };

    /// <summary>
    /// The description marks the width as custom. The starting values put the two slots at 0.75 and
    /// -0.75, and Port has no ShortName.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaSpyHorizontalGrad { get; } = new Frame
    {
        PresetId = 5,
        Name = "SeaSpy Horizontal Gradiometer",
        Description = "SeaSpy horizontal gradiometer frame, custom width allowed",
        Slots = new List<Slot>
        {
            new Slot(0.75f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-0.75f, 0, 0.0f) { Name = "Port", Id = 2 }
        }
    };

    /// <summary>
    /// Fore is at 0 and Aft at 10 on the second coordinate, and the description marks the length as
    /// custom.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaSpyLongitudinalGrad { get; } = new Frame
    {
        PresetId = 6,
        Name = "SeaSpy Longitudinal Gradiometer",
        Description = "SeaSpy longitudinal gradiometer , custom length allowed",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0.0f) { Name = "Fore", Id = 3 },
            new Slot(0, 10, 0.0f) { Name = "Aft", Id = 4 },
        }
    };

    /// <summary>
    /// The Middle slot uses id 14 and sits at 10 on the second coordinate, between Fore (id 3, at
    /// 0) and Aft (id 4, at 20).
    /// </summary>
    [XmlIgnore]
    public static Frame SeaSpyLongGradWithVectorMag { get; } = new Frame
    {
        PresetId = 7,
        Name = "SeaSpy Longitudinal Gradiometer With Vector Mag",
        Description = "SeaSpy longitudinal gradiometer with vector mag",
        Slots = new List<Slot>
        {
            new Slot(0, 0, 0.0f) { Id = 3, Name = "Fore" },
            new Slot(0, 10, 0.0f) { Id = 14, Name = "Middle", ShortName = "Mid" },
            new Slot(0, 20, 0.0f) { Id = 4, Name = "Aft" },
        }
    };

    /// <summary>
    /// Differs from SeaQuestStandard only in wing width: Starboard and Port sit at 1 and -1 instead
    /// of 0.75 and -0.75.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuestLarge { get; } = new Frame
    {
        PresetId = 8,
        Name = "SeaQuest Large",
        Description = "SeaQuest with Large horizontal wings",
        Slots = new List<Slot>()
        {
            new Slot(1f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-1f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.75f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

    /// <summary>
    /// Same as SeaQuestStandard except that the Vertical slot is at -0.5 instead of -0.75 on the
    /// third coordinate.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuestShort { get; } = new Frame
    {
        PresetId = 9,
        Name = "SeaQuest Short",
        Description = "SeaQuest with short vertical wing",
        Slots = new List<Slot>()
        {
            new Slot(.75f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-.75f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.5f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

    [XmlIgnore]
    public static Frame SeaQuestStandard { get; } = new Frame
    {
        PresetId = 10,
        Name = "SeaQuest",
        Description = "SeaQuest Standard",
        Slots = new List<Slot>()
        {
            new Slot(.75f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-.75f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.75f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

    /// <summary>
    /// Same as SeaQuestStandard except that Aft is at 0.81 instead of 1.2 on the second coordinate.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuest2 { get; } = new Frame
    {
        PresetId = 11,
        Name = "SeaQuest2",
        Description = "SeaQuest2 - Standard",
        Slots = new List<Slot>()
        {
            new Slot(.75f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-.75f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 0.81f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.75f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

    /// <summary>
    /// No PresetId is set, so it stays -1 and Equals matches this frame with none, not even itself.
    /// Compared with SeaQuestStandard, the Vertical slot is at -0.8.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuestStandard_Legacy { get; } = new Frame
    {
        Name = "SeaQuest Standard (Legacy)",
        Description = "SeaQuest with Legacy Standard wings",
        Slots = new List<Slot>()
        {
            new Slot(.75f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-.75f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.8f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

    /// <summary>
    /// Also left at PresetId -1. It matches SeaQuestLarge apart from the Vertical slot at -0.8.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuestLarge_Legacy { get; } = new Frame
    {
        Name = "SeaQuest Large (Legacy)",
        Description = "SeaQuest with Legacy Large horizontal wings",
        Slots = new List<Slot>()
        {
            new Slot(1f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-1f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.8f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };
    
    /// <summary>
    /// Also left at PresetId -1, with wings at 0.5 and -0.5 and the Vertical slot at -0.5.
    /// </summary>
    [XmlIgnore]
    public static Frame SeaQuestCompact_Legacy { get; } = new Frame
    {
        Name = "SeaQuest Large (Legacy)",
        Description = "SeaQuest with Legacy Small vertical and horizontal wings",
        Slots = new List<Slot>()
        {
            new Slot(.5f, 0, 0.0f) { Name = "Starboard", Id = 1, ShortName = "Strb" },
            new Slot(-.5f, 0, 0.0f) { Name = "Port", Id = 2 },
            new Slot(0, 1.2f, 0.0f) { Name = "Aft", Id = 4 },
            new Slot(0, 0, -.5f) { Name = "Vertical", Id = 5, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" }
        }
    };

}
