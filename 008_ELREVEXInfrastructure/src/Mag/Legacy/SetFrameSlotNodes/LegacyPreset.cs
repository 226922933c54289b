/*
 * Builds a catalogue of sensor-package presets, each pairing a Frame with the sensors expected on
 * its slots, plus a mag type, vehicle, display text, image resource paths and sample rates.
 * GetPresets re-creates every preset through InitPresets on each call and returns them in a fixed
 * order. GetLegacyPresetFromStructure walks that list to find the preset that fits a given
 * MagStructure_SetFrameSlotNodes, comparing mag type, vehicle and sensors by type and slot in both
 * directions, and skipping sensors whose type is in OptionalSensors. The public static fields stay
 * null until GetPresets has run once.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes;

public class LegacyPreset
{
    /// <summary>
    /// WPF pack URI prefix, which the constructor puts in front of each image file name.
    /// </summary>
    private const string prefix = "pack://application:,,,/Views;component/SensorSelector/MagImages/";

    /// <summary>
    /// These are assigned only in InitPresets, which runs on every GetPresets call. They are null
    /// before the first call and hold a fresh instance after each call, so a reference kept from an
    /// earlier call is a different object from the current one.
    /// </summary>
    public static LegacyPreset SeaSpy;
    public static LegacyPreset SeaSpyWithImu;
    public static LegacyPreset AuvExplorer;
    public static LegacyPreset AuvExplorer2;
    public static LegacyPreset GemDrone;
    public static LegacyPreset SeaSpyHorizontalGradiometer;
    public static LegacyPreset SeaSpyLongitudinalGradiometer;
    public static LegacyPreset SeaQuest2Sensor;
    public static LegacyPreset SeaQuest3Sensor;
    public static LegacyPreset SeaQuest4Sensor;
    public static LegacyPreset SeaSpyLongGradWithVectorMag;
    public static LegacyPreset SeaSpyWithVectorMag;
    public static LegacyPreset PodArray;
    public static LegacyPreset SeaQuest2;

    /// <summary>
    /// Builds a new list on each read. Sensors of these types are ignored on both sides of the
    /// matching in GetLegacyPresetFromStructure.
    /// </summary>
    public static List<SensorType> OptionalSensors => new List<SensorType> { SensorType.Altimeter, SensorType.GPS, SensorType.Pressure };

    public SensorList SensorList { get; set; }
    public MagType MagType { get; set; }
    public Vehicle Vehicle { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ImageSource { get; set; }
    public string GpsImageSource { get; set; }

    // Available sample rate options for this preset
    public List<double> SampleRates { get; set; } = new List<double> { 0.2, 0.3, 1, 2, 4 }; // Hz. 0.2 == 5 seconds, 0.3 == 3 seconds
    /// <summary>
    /// Presets share the static Frame instances, so editing this frame's slots edits it for every
    /// preset and caller using it.
    /// </summary>
    public Frame Frame { get; set; }

    /// <summary>
    /// Sets the defaults MagType SeaQuest and Vehicle Boat, which the object initializers may
    /// override. SeaQuest4Sensor keeps MagType SeaQuest, and every preset that sets no Vehicle is a
    /// Boat.
    /// </summary>
    private LegacyPreset(string name, string description, string imageName, string gpsImageName)
    {
        Name = name;
        Description = description;
        ImageSource = prefix + imageName;
        GpsImageSource = prefix + gpsImageName;
        MagType = MagType.SeaQuest;
        Vehicle = Vehicle.Boat;
    }

    /// <summary>
    /// Loop through all presets and return the one matching the supplied MagStructure
    /// </summary>
    public static LegacyPreset GetLegacyPresetFromStructure(MagStructure_SetFrameSlotNodes magstru)
    {
        // Only presets with the structure's MagType are tried, in list order, and the first full
        // match is returned. Example: a SeaSPY boat structure with Mag and Pressure on slot 3 and
        // Mag on slot 4 fails SeaSpy (it has no Mag on slot 0) and the horizontal gradiometer
        // (slots 1 and 2). It then passes SeaSpyLongitudinalGradiometer, whose only non-optional
        // sensors are Mag on slots 3 and 4, so that preset is returned.
        foreach (var preset in GetPresets().Where(preset => preset.MagType == magstru.MagType))
        {
            // Any PodArray structure maps to the PodArray preset without any sensor comparison.
            // The test sits inside the loop, so it is reached only because the PodArray preset
            // itself passes the MagType filter.
            if (magstru.MagType == MagType.PodArray)
            {
                return LegacyPreset.PodArray;
            }

            // Every sensor in passed-in structure has a slot that corresponds with the slot in the preset
            if (magstru.SensorList.All(s => IsOptional(s.Type) || preset.SensorList.Contains(s.Type, s.SlotId)))
            {
                // All sensor slot numbers associated with this preset match that of the provided magstruct?
                if (preset.SensorList.All(s => IsOptional(s.Type) || magstru.SensorList.Contains(s.Type, s.SlotId))
                    && preset.MagType == magstru.MagType
                    && preset.Vehicle == magstru.Vehicle)
                {
                    // Both directions must hold. The first check rejects a structure with a sensor
                    // the preset lacks, and the second rejects a preset needing a sensor the
                    // structure lacks. So a structure with only Starboard and Port mags matches
                    // SeaQuest2Sensor and never SeaQuest3Sensor, which also needs Mag on slot 5.
                    return preset;
                }
            }
        }
        // Reached when no preset of the structure's MagType passes both sensor checks and the
        // vehicle check.
        return null;
    }

    /// <summary>
    /// The order decides which preset wins if more than one could match.
    /// </summary>
    public static List<LegacyPreset> GetPresets()
    {
        // Every call creates new preset objects, so entries from separate calls are not the same
        // instances.
        InitPresets();
        var presets = new List<LegacyPreset>
        {
            LegacyPreset.SeaSpy,
            LegacyPreset.PodArray,
            LegacyPreset.SeaSpyHorizontalGradiometer,
            LegacyPreset.SeaSpyLongitudinalGradiometer,
            LegacyPreset.SeaQuest2Sensor,
            LegacyPreset.SeaQuest3Sensor,
            LegacyPreset.SeaQuest4Sensor,
            LegacyPreset.SeaQuest2,
            LegacyPreset.AuvExplorer2,
            LegacyPreset.AuvExplorer,
            LegacyPreset.GemDrone,
            LegacyPreset.SeaSpyLongGradWithVectorMag,
            LegacyPreset.SeaSpyWithVectorMag
        };
        return presets;
    }

    public static bool IsOptional(SensorType sensorType)
    {
        return OptionalSensors.Contains(sensorType);
    }

    private static void InitPresets()
    {
        // Frame.SeaSpy has a single slot with id 0, matching the slot 0 used by all of these
        // sensors. Vehicle stays Boat.
        SeaSpy = new LegacyPreset(
                    "SeaSPY/Explorer",
                    "Single Sensor Magnetometer",
                    "SeaSPY.png",
                    "SeaSPY.png" // gps preset use the same image as preset
                    )
        {
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(0, SensorType.Mag),
                        new Sensor(0, SensorType.Pressure),
                        new Sensor(0, SensorType.Altimeter),
                    }),
            MagType = MagType.SeaSPY,
            Frame = Frame.SeaSpy,
        };

        // Same sensors as SeaSpy, but Vehicle Auv, so matching tells the two apart by vehicle
        // alone.
        AuvExplorer = new LegacyPreset(
                    "AUV+Explorer without tilt sensor",
                    "Single Sensor Magnetometer",
                    "AuvEx.png",
                    "AuvEx.png"
                    )
        {
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(0, SensorType.Mag),
                        new Sensor(0, SensorType.Pressure),
                        new Sensor(0, SensorType.Altimeter),
                    }),
            MagType = MagType.SeaSPY,
            Vehicle = Vehicle.Auv,
            Frame = Frame.SeaSpy,
        };
        // Adds Tilt on slot 0. Tilt is not optional, so a structure with Tilt can match only this
        // preset, and one without Tilt only AuvExplorer.
        AuvExplorer2 = new LegacyPreset(
                    "AUV+Explorer",
                    "Single Sensor Magnetometer",
                    "AuvEx.png",
                    "AuvEx.png"
                    )
        {
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(0, SensorType.Mag),
                        new Sensor(0, SensorType.Pressure),
                        new Sensor(0, SensorType.Altimeter),
                        new Sensor(0, SensorType.Tilt),
                    }),
            MagType = MagType.SeaSPY,
            Vehicle = Vehicle.Auv,
            Frame = Frame.SeaSpy,
        };
        // Drone vehicle on NoFrame. Tilt is required here, while Pressure is left out and, being
        // optional, does not affect matching.
        GemDrone = new LegacyPreset(
                    "GEM Drone Mag",
                    "GEM Single Sensor Magnetometer",
                    "GemMag.png",
                    "GemMag.png"
                    )
        {
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(0, SensorType.Mag),
                        new Sensor(0, SensorType.Altimeter),
                        new Sensor(0, SensorType.Tilt),
                    }),
            MagType = MagType.SeaSPY,
            Vehicle = Vehicle.Drone,
            Frame = Frame.NoFrame
        };

        // Sensors on slots 1 and 2 match the Starboard and Port slot ids of
        // Frame.SeaSpyHorizontalGrad.
        SeaSpyHorizontalGradiometer = new LegacyPreset(
                    "SeaSPY Gradiometer",
                    "Horizontal axis gradiometer",
                    "SSHG.png",
                    "SSHG.png"
                    )
        {
            MagType = MagType.SeaSPY,
            Frame = Frame.SeaSpyHorizontalGrad,
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(2, SensorType.Mag),
                        new Sensor(2, SensorType.Pressure),
                        new Sensor(2, SensorType.Altimeter),
                        new Sensor(1, SensorType.Mag),
                        new Sensor(1, SensorType.Pressure),
                        new Sensor(1, SensorType.Altimeter),
                    })
        };

        // Slots 3 and 4 match the Fore and Aft ids of Frame.SeaSpyLongitudinalGrad. Its Name is
        // the same as SeaSpyHorizontalGradiometer's, and only the Description differs.
        SeaSpyLongitudinalGradiometer = new LegacyPreset(
                    "SeaSPY Gradiometer",
                    "Longitudinal axis gradiometer",
                    "SSLG.png",
                    "SSLG.png"
                    )
        {
            MagType = MagType.SeaSPY,
            Frame = Frame.SeaSpyLongitudinalGrad,
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(3, SensorType.Mag),
                        new Sensor(3, SensorType.Pressure),
                        new Sensor(3, SensorType.Altimeter),
                        new Sensor(4, SensorType.Mag),
                        new Sensor(4, SensorType.Pressure),
                        new Sensor(4, SensorType.Altimeter),
                    })
        };

        // Imu, Tilt and FluxGateMag sit on slot 14, the Middle slot of its frame. None of these
        // types is optional, so all three must be in the structure for this preset to match.
        SeaSpyLongGradWithVectorMag = new LegacyPreset(
                    "SeaSPY Gradiometer with Vector Mag",
                    "Longitudinal axis gradiometer with Flux-Gate Mag and Inertial Measurement Unit",
                    "SSLGVecMag.png",
                    "SSLGVecMag.png"
                    )
        {
            MagType = MagType.SeaSPY,
            Frame = Frame.SeaSpyLongGradWithVectorMag,
            SensorList = new SensorList(new List<Sensor>
                    {
                        new Sensor(3, SensorType.Mag),
                        new Sensor(3, SensorType.Pressure),
                        new Sensor(3, SensorType.Altimeter),
                        new Sensor(4, SensorType.Mag),
                        new Sensor(4, SensorType.Pressure),
                        new Sensor(4, SensorType.Altimeter),
                        new Sensor(14, SensorType.Imu),
                        new Sensor(14, SensorType.Tilt),
                        new Sensor(14, SensorType.FluxGateMag)
                    })
        };

        // Uses the longitudinal gradiometer frame, with the scalar mag on slot 3 (Fore) and the
        // vector sensors on slot 4 (Aft).
        SeaSpyWithVectorMag = new LegacyPreset(
                    "SeaSPY with Vector Mag",
                    "SeaSPY with Flux-Gate Mag and Inertial Measurement Unit",
                    "SSVecMag.png",
                    "SSVecMag.png")
        {
            Frame = Frame.SeaSpyLongitudinalGrad,
            SensorList = new SensorList
                    {
                        new Sensor(3, SensorType.Mag),
                        new Sensor(3, SensorType.Pressure),
                        new Sensor(3, SensorType.Altimeter),
                        new Sensor(4, SensorType.Imu),
                        new Sensor(4, SensorType.Tilt),
                        new Sensor(4, SensorType.FluxGateMag),
                    },
            MagType = MagType.SeaSPY
        };

        // Here the GPS image name differs from the main one. Tilt, Altimeter and Pressure sit on
        // slot 0, the Center slot of Frame.SeaQuestStandard.
        SeaQuest2Sensor = new LegacyPreset(
                    "2-Sensor SeaQuest",
                    "Starboard and Port Magnetometers",
                    "sp.png",
                    "spg.png"
                    )
        {
            MagType = MagType.SeaQuest,
            Frame = Frame.SeaQuestStandard,
            SensorList = new SensorList
                    {
                        new Sensor(1, SensorType.Mag),
                        new Sensor(2, SensorType.Mag),
                        new Sensor(0, SensorType.Tilt),
                        new Sensor(0, SensorType.Altimeter),
                        new Sensor(0, SensorType.Pressure)
                    }
        };

        // Adds Mag on slot 5 (Vertical), which the two-way check requires before it picks this
        // preset over SeaQuest2Sensor.
        SeaQuest3Sensor = new LegacyPreset(
                    "3-Sensor SeaQuest",
                    "Starboard, Port and Vertical Magnetometers",
                    "spv.png",
                    "spvg.png"
                    )
        {
            MagType = MagType.SeaQuest,
            Frame = Frame.SeaQuestStandard,
            SensorList = new SensorList
                    {
                        new Sensor(1, SensorType.Mag),
                        new Sensor(2, SensorType.Mag),
                        new Sensor(5, SensorType.Mag),
                        new Sensor(0, SensorType.Tilt),
                        new Sensor(0, SensorType.Altimeter),
                        new Sensor(0, SensorType.Pressure)
                    }
        };

        // MagType is not set, so it keeps the constructor default SeaQuest. Its sensors are the
        // same as SeaQuest2's, and only MagType separates the two during matching.
        SeaQuest4Sensor = new LegacyPreset(
                    "4-Sensor SeaQuest",
                    "Starboard, Port, Aft and Vertical Magnetometers",
                    "spav.png",
                    "spavg.png"
                    )
        {
            Frame = Frame.SeaQuestStandard,
            SensorList = new SensorList
                    {
                        new Sensor(1, SensorType.Mag),
                        new Sensor(2, SensorType.Mag),
                        new Sensor(4, SensorType.Mag),
                        new Sensor(5, SensorType.Mag),
                        new Sensor(0, SensorType.Tilt),
                        new Sensor(0, SensorType.Altimeter),
                        new Sensor(0, SensorType.Pressure)
                    }
        };

        // Replaces the default sample rates with 1 to 20 Hz. Its empty SensorList is never
        // compared, because matching returns this preset on MagType alone.
        PodArray = new LegacyPreset(
                    "Synapse",
                    "Scalable network array",
                    "MagPodArray.png",
                    "MagPodArray.png"
            )
        {
            MagType = MagType.PodArray,
            Frame = Frame.Synapse5,
            SampleRates = new List<double> { 1, 2, 5, 10, 20 }, // Hz
            SensorList = new SensorList()
        };

        // Uses MagType SeaQuest2 and Frame.SeaQuest2, whose Aft slot is at 0.81 rather than 1.2.
        SeaQuest2 = new LegacyPreset(
                "SeaQuest2",
                "3 axis gradiometer",
                "SQ2.png",
                "SQ2.png"
            )
        {
            MagType = MagType.SeaQuest2,
            Frame = Frame.SeaQuest2,
            SensorList = new SensorList
                {
                    new Sensor(1, SensorType.Mag),
                    new Sensor(2, SensorType.Mag),
                    new Sensor(4, SensorType.Mag),
                    new Sensor(5, SensorType.Mag),
                    new Sensor(0, SensorType.Tilt),
                    new Sensor(0, SensorType.Altimeter),
                    new Sensor(0, SensorType.Pressure)
                }
        };

        // Every sensor, including Imu, Tilt and FluxGateMag, is on slot 0, the single slot of
        // Frame.SeaSpy.
        SeaSpyWithImu = new LegacyPreset(
                    "SeaSPY with IMU",
                    "Single Magnetometer with Inertial Measurement Unit",
                    "SeaSPY+IMU4.png",
                    "SeaSPY+IMU4.png"
                )
        {
            SensorList = new SensorList
                    {
                        new Sensor(0, SensorType.Mag),
                        new Sensor(0, SensorType.Pressure),
                        new Sensor(0, SensorType.Imu),
                        new Sensor(0, SensorType.Tilt),
                        new Sensor(0, SensorType.FluxGateMag),
                        new Sensor(0, SensorType.Altimeter),
                    },
            MagType = MagType.SeaSPY,
            Frame = Frame.SeaSpy,
        };
    }
}
