/*
 * Supplies ready-made Frame layouts as static properties, each built once when the class
 * initializes. MagArrayPresets and SeaQuestPresets build a new list on every read, but those lists
 * hold the same shared Frame instances. SetSlotOffset or any other edit on a listed frame
 * therefore changes that preset for every later caller; Frame.DeepCopy gives an independent copy.
 * Slot arguments are read below as X, Y and Z offsets, the axes Frame uses for Width, Length and
 * Height. Presets that appear in neither collection are reached through their own properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Infrastructure.MagArray;

public static class FramePreset
{
    [XmlIgnore]
    public static List<Frame> MagArrayPresets => GetSynapsePresets();

    public static List<Frame> SeaQuestPresets => LoadSqPresets();

    private static List<Frame> GetSynapsePresets() => new List<Frame>()
    {
        Synapse1,
        Synapse2,
        Katria,
        Synapse5,
        Synapse10
    };

    /// <summary>
    /// Four SeaQuest presets. The SeaSpy and Explorer presets are in neither list.
    /// </summary>
    private static List<Frame> LoadSqPresets() => new List<Frame>()
    {
        SeaQuest2,
        SeaQuestStandard,
        SeaQuestShort,
        SeaQuestLarge
    };

    [XmlIgnore]
    public static Frame NoFrame { get; } = new Frame()
    {
        PresetId = 0,
        Name = "No Frame",
        Slots = new List<Slot>()
        {
            new Slot(0, 0, 0) { Name = "", Id = SlotId.Default }
        }
    };
    [XmlIgnore]
    public static Frame Synapse1 { get; } = new Frame()
    {
        PresetId = 1,
        Name = "Single Node",
        Description = "Single Node frame used for synapse",
        Slots = new List<Slot>()
        {
            new Slot(0, 0, 0) { Name = "A", Id = SlotId.A },
        }
    };
    [XmlIgnore]
    public static Frame Synapse2 { get; } = new Frame()
    {
        PresetId = 2,
        Name = "2-Node",
        Description = "Two node frame used for synapse, or explorer horizontal gradiometer.",
        Slots = new List<Slot>()
        {
            new Slot( .75,  5.0, 0) { Name = "A", Id = SlotId.A },
            new Slot(-.75, 5.0, 0) { Name = "B", Id = SlotId.B },
        }
    };
    [XmlIgnore]
    public static Frame Synapse5 { get; } = new Frame()
    {
        PresetId = 3,
        Name = "5-Node",
        Description = "Five node frame used for synapse.",
        Slots = new List<Slot>()
        {
            new Slot(1.5, 6.300, 0) { Name = "A", Id = SlotId.A },
            new Slot(0.5, 6.300, 0) { Name = "B", Id = SlotId.B },
            new Slot(0.0, 6.300, 0) { Name = "C", Id = SlotId.C },
            new Slot(-.5, 6.300, 0) { Name = "D", Id = SlotId.D },
            new Slot(-1.5, 6.300, 0) { Name = "E", Id = SlotId.E },
        }
    };
    [XmlIgnore]
    public static Frame Synapse10 { get; } = new Frame()
    {
        PresetId = 13,
        Name = "10-Node",
        Description = "Ten node frame used for synapse.",
        Slots = new List<Slot>()
        {
            new Slot(2.5, 0.000, 0) { Name = "A", Id = SlotId.A },
            new Slot(1.25, 0.000, 0) { Name = "B", Id = SlotId.B },
            new Slot(0.0, 0.000, 0) { Name = "C", Id = SlotId.C },
            new Slot(-1.25, 0.000, 0) { Name = "D", Id = SlotId.D },
            new Slot(-2.5, 0.000, 0) { Name = "E", Id = SlotId.E },

            new Slot( 2.5, 0.000, -.5) { Name = "F", Id = SlotId.F },
            new Slot( 1.25, 0.000, -.5) { Name = "G", Id = SlotId.G },
            new Slot( 0.0, 0.000, -.5) { Name = "H", Id = SlotId.H },
            new Slot(-1.25, 0.000, -.5) { Name = "I", Id = SlotId.I },
            new Slot(-2.5, 0.000, -.5) { Name = "J", Id = SlotId.J },
        }
    };
    [XmlIgnore]
    public static Frame SeaSpy { get; } = new Frame()
    {
        PresetId = 4,
        Name = "SeaSpy",
        Description = "Direct connection",
        Slots = new List<Slot>()
        {
            new Slot(0, 0, 0) { Name = "", ShortName = "", Id = SlotId.Default },
        }
    };
    [XmlIgnore]
    public static Frame SeaSpyHorizontalGrad { get; } = new Frame()
    {
        PresetId = 5,
        Name = "SeaSpy Horizontal Gradiometer",
        Description = "SeaSpy horizontal gradiometer frame, custom width allowed",
        Slots = new List<Slot>()
        {
            new Slot( .75, 0, 0) { Name = "Starboard", Id = SlotId.Starboard, ShortName = "Strb" },
            new Slot(-.75, 0, 0) { Name = "Port", Id = SlotId.Port },
        }
    };
    [XmlIgnore]
    public static Frame SeaSpyLongitudinalGrad { get; } = new Frame()
    {
        PresetId = 6,
        Name = "SeaSpy Longitudinal Gradiometer",
        Description = "SeaSpy longitudinal gradiometer",
        Slots = new List<Slot>()
        {
            new Slot(0, 0,  0) { Name = "Fore", Id = SlotId.Fore },
            new Slot(0, 10, 0) { Name = "Aft", Id = SlotId.Aft },
        }
    };
    [XmlIgnore]
    public static Frame SeaSpyLongGradWithVectorMag { get; } = new Frame()
    {
        PresetId = 7,
        Name = "SeaSpy Longitudinal Gradiometer With Vector Mag",
        Description = "SeaSpy longitudinal gradiometer with vector mag",
        Slots = new List<Slot>()
        {
            new Slot(0, 0, 0) { Id = SlotId.Fore, Name = "Fore" },
            new Slot(0, 10, 0) { Id = SlotId.Middle, Name = "Middle", ShortName = "Mid" },
            new Slot(0, 20, 0) { Id = SlotId.Aft, Name = "Aft" },
        }
    };

    [XmlIgnore]
    public static Frame SeaQuestLarge { get; } = new Frame()
    {
        PresetId = 8,
        Name = "Large",
        Description = "SeaQuest with Large horizontal wings",
        Slots = new List<Slot>()
        {
            new Slot( 1, 0, 0) { Name = "Starboard", Id = SlotId.Starboard, ShortName = "Strb" },
            new Slot( -1, 0, 0) { Name = "Port", Id = SlotId.Port },
            new Slot( 0, 1.2, 0) { Name = "Aft", Id = SlotId.Aft },
            new Slot(0, 0, -.75) { Name = "Vertical", Id = SlotId.Vertical, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" },
        }
    };

    [XmlIgnore]
    public static Frame SeaQuestShort { get; } = new Frame()
    {
        PresetId = 9,
        Name = "Short",
        Description = "SeaQuest with short vertical wing",
        Slots = new List<Slot>()
        {
            new Slot(.75, 0, 0) { Name = "Starboard", Id = SlotId.Starboard, ShortName = "Strb" },
            new Slot(-.75, 0, 0) { Name = "Port", Id = SlotId.Port },
            new Slot( 0, 1.2, 0) { Name = "Aft", Id = SlotId.Aft },
            new Slot(0, 0, -.50) { Name = "Vertical", Id = SlotId.Vertical, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" },
        }
    };
    [XmlIgnore]
    public static Frame SeaQuestStandard { get; } = new Frame()
    {
        PresetId = 10,
        Name = "Standard",
        Description = "SeaQuest Standard",
        Slots = new List<Slot>()
        {
            new Slot(.75, 0, 0) { Name = "Starboard", Id = SlotId.Starboard, ShortName = "Strb" },
            new Slot(-.75, 0, 0) { Name = "Port", Id = SlotId.Port },
            new Slot( 0, 1.2, 0) { Name = "Aft", Id = SlotId.Aft },
            new Slot(0, 0, -.750) { Name = "Vertical", Id = SlotId.Vertical, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" },
        }
    };
    [XmlIgnore]
    public static Frame SeaQuest2 { get; } = new Frame()
    {
        PresetId = 11,
        Name = "SQ2",
        Description = "SeaQuest2 Standard",
        Slots = new List<Slot>()
        {
            new Slot(.75, 0, 0) { Name = "Starboard", Id = SlotId.Starboard, ShortName = "Strb" },
            new Slot(-.75, 0, 0) { Name = "Port", Id = SlotId.Port },
            new Slot( 0, 0.81, 0) { Name = "Aft", Id = SlotId.Aft },
            new Slot(0, 0, -.750) { Name = "Vertical", Id = SlotId.Vertical, ShortName = "Vert" },
            new Slot(0, 0, 0) { Name = "Center", Id = 0, ShortName = "" },
        }
    };
    [XmlIgnore]
    public static Frame ExplorerHorizontalGradiometer { get; } = new Frame()
    {
        PresetId = 12,
        Name = "Explorer Horizontal Gradiometer",
        Description = "Two node frame used for explorer horizontal gradiometer.",
        Slots = new List<Slot>()
        {
            new Slot( .75,  5.0, 0) { Name = "Starboard", Id = SlotId.Starboard },
            new Slot(-.75, 5.0, 0) { Name = "Port", Id = SlotId.Port },
        }
    };

    [XmlIgnore]
    public static Frame AuvExplorerHorizontalGradiometer { get; } = new Frame()
    {
        PresetId = 13,
        Name = "Explorer Horizontal Gradiometer with AUV",
        Description = "Two node frame used with AUV for explorer horizontal gradiometer.",
        Slots = new List<Slot>()
        {
            new Slot( .75,  5.0, 0) { Name = "Starboard", Id = SlotId.Starboard },
            new Slot(-.75, 5.0, 0) { Name = "Port", Id = SlotId.Port },
            new Slot(0, 0, 0) { Name = "Auv", Id = 0 }
        }
    };

    [XmlIgnore]
    public static Frame Katria { get; } = new Frame()
    {
        PresetId = 14,
        Name = "EIVA Katria",
        Description = "Katria frame with 4 node synapse.",
        Slots = new List<Slot>()
        {
            new Slot(2.5, 5, 0) { Name = "A", Id = SlotId.A },
            new Slot(0.83, 5, 0) { Name = "B", Id = SlotId.B },
            new Slot(-0.83, 5, 0) { Name = "C", Id = SlotId.C },
            new Slot(-2.5, 5, 0) { Name = "D", Id = SlotId.D },
        }
    };
}
