/*
 * Builds every named preset in one pass. Each preset is made from a name, a description and two
 * picture names. An object initializer then sets its editor factory, mag type, frame and flags,
 * and chained AddNode calls place one node per slot with the sensor types it carries. AddNode
 * returns the preset, so each definition is a single expression assigned to its static property.
 * The shared sensor arrays below are passed to several AddNode calls.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.MagArray;

namespace ELREVEX.Views.SensorSelector
{
    /// <summary>
    /// The preset definitions behind MagPreset.Presets: each one names its picture, its frame, the
    /// sensor types of the node in each slot (the layouts of the legacy presets, laid on the
    /// FramePreset frames) and the options panel the sensor selector shows for it.
    /// </summary>
    public partial class MagPreset
    {
        /// <summary>
        /// The sensor set of a SeaSPY node: the magnetometer plus pressure and altimeter. It is
        /// used for the single-sensor presets and for each sensor of the SeaSPY gradiometers.
        /// </summary>
        private static readonly SensorType[] SeaSpySensors = { SensorType.Mag, SensorType.Pressure, SensorType.Altimeter };
        /// <summary>
        /// The sensors of the vector node that the vector mag presets add beside their SeaSPY
        /// sensors.
        /// </summary>
        private static readonly SensorType[] VectorSensors = { SensorType.Imu, SensorType.Tilt, SensorType.FluxGateMag };
        /// <summary>
        /// The shared sensors the SeaQuest presets place on their Default slot, apart from the
        /// magnetometer slots.
        /// </summary>
        private static readonly SensorType[] SeaQuestSensors = { SensorType.Tilt, SensorType.Altimeter, SensorType.Pressure };

        private static void InitPresets()
        {
            // Single-sensor presets put their one node in slot 0 and set IsGradiometer to false
            // explicitly. GetDetailPanel is a factory, so each call builds a new editor.
            SeaSpy = new MagPreset("SeaSPY/Explorer", "Single Sensor Magnetometer", "SeaSPY.png", "SeaSPY.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Frame = FramePreset.SeaSpy, ShowAltimeterOption = true
            }.AddNode(0, SeaSpySensors);

            SeaSpyWithImu = new MagPreset("SeaSPY with IMU", "Single Magnetometer with Inertial Measurement Unit", "SeaSPY+IMU4.png", "SeaSPY+IMU4.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Frame = FramePreset.SeaSpy, ShowAltimeterOption = true
            }.AddNode(0, new[] { SensorType.Mag, SensorType.Pressure, SensorType.Imu, SensorType.Tilt });

            // This preset and the next differ in name and in Tilt. This one uses SeaSpySensors
            // (mag, pressure, altimeter), while the next adds Tilt to the same three.
            AuvExplorer = new MagPreset("AUV+Explorer without tilt sensor", "Single Sensor Magnetometer", "AuvEx.png", "AuvEx.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Vehicle = Vehicle.Auv, Frame = FramePreset.SeaSpy, ShowAltimeterOption = true
            }.AddNode(0, SeaSpySensors);

            AuvExplorer2 = new MagPreset("AUV+Explorer", "Single Sensor Magnetometer", "AuvEx.png", "AuvEx.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Vehicle = Vehicle.Auv, Frame = FramePreset.SeaSpy, ShowAltimeterOption = true
            }.AddNode(0, new[] { SensorType.Mag, SensorType.Pressure, SensorType.Altimeter, SensorType.Tilt });

            // The drone preset uses no frame, and its node has no pressure sensor.
            GemDrone = new MagPreset("GEM Drone Mag", "GEM Single Sensor Magnetometer", "GemMag.png", "GemMag.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Vehicle = Vehicle.Drone, Frame = FramePreset.NoFrame, ShowAltimeterOption = true
            }.AddNode(0, new[] { SensorType.Mag, SensorType.Altimeter, SensorType.Tilt });

            // Gradiometer presets leave IsGradiometer and ShowAltimeterOption unset. This
            // horizontal one puts a SeaSPY node at each side, port and starboard.
            SeaSpyHorizontalGradiometer = new MagPreset("SeaSPY Gradiometer", "Horizontal axis gradiometer", "SSHG.png", "SSHG.png")
            {
                GetDetailPanel = () => new SeaSpyGradiometerSpanPanel(), MagType = MagType.SeaSPY, Frame = FramePreset.SeaSpyHorizontalGrad
            }.AddNode(SlotId.Port, SeaSpySensors).AddNode(SlotId.Starboard, SeaSpySensors);

            SeaSpyLongitudinalGradiometer = new MagPreset("SeaSPY Gradiometer", "Longitudinal axis gradiometer", "SSLG.png", "SSLG.png")
            {
                GetDetailPanel = () => new SeaSpyGradiometerSpanPanel(), MagType = MagType.SeaSPY, Frame = FramePreset.SeaSpyLongitudinalGrad
            }.AddNode(SlotId.Fore, SeaSpySensors).AddNode(SlotId.Aft, SeaSpySensors);

            // Same fore and aft nodes as the longitudinal gradiometer, plus the vector node in the
            // middle slot, on a frame of its own.
            SeaSpyLongGradWithVectorMag = new MagPreset("SeaSPY Gradiometer with Vector Mag", "Longitudinal axis gradiometer with Flux-Gate Mag and Inertial Measurement Unit", "SSLGVecMag.png", "SSLGVecMag.png")
            {
                GetDetailPanel = () => new SeaSpyGradiometerSpanPanel(), MagType = MagType.SeaSPY, Frame = FramePreset.SeaSpyLongGradWithVectorMag
            }.AddNode(SlotId.Fore, SeaSpySensors).AddNode(SlotId.Aft, SeaSpySensors).AddNode(SlotId.Middle, VectorSensors);

            // Uses the longitudinal gradiometer frame but is marked as not a gradiometer: its aft
            // slot holds the vector node, not a second magnetometer.
            SeaSpyWithVectorMag = new MagPreset("SeaSPY with Vector Mag", "SeaSPY with Flux-Gate Mag and Inertial Measurement Unit", "SSVecMag.png", "SSVecMag.png")
            {
                GetDetailPanel = () => new SeaSpyEditor(), MagType = MagType.SeaSPY, IsGradiometer = false, Frame = FramePreset.SeaSpyLongitudinalGrad
            }.AddNode(SlotId.Fore, SeaSpySensors).AddNode(SlotId.Aft, VectorSensors);

            // The SeaQuest magnetometer slots get no sensor list in their AddNode calls; the tilt,
            // altimeter and pressure sensors sit on the extra Default node. Unlike the SeaSPY
            // presets, the two picture names differ.
            SeaQuest2Sensor = new MagPreset("2-Sensor SeaQuest", "Starboard and Port Magnetometers", "sp.png", "spg.png")
            {
                GetDetailPanel = () => new SeaQuestEditor(), MagType = MagType.SeaQuest, Frame = FramePreset.SeaQuestStandard
            }.AddNode(SlotId.Starboard).AddNode(SlotId.Port).AddNode(SlotId.Default, SeaQuestSensors);

            SeaQuest3Sensor = new MagPreset("3-Sensor SeaQuest", "Starboard, Port and Vertical Magnetometers", "spv.png", "spvg.png")
            {
                GetDetailPanel = () => new SeaQuestEditor(), MagType = MagType.SeaQuest, Frame = FramePreset.SeaQuestStandard
            }.AddNode(SlotId.Starboard).AddNode(SlotId.Port).AddNode(SlotId.Vertical).AddNode(SlotId.Default, SeaQuestSensors);

            // Each larger SeaQuest adds one slot: the 2-sensor has starboard and port, the
            // 3-sensor adds vertical, and the 4-sensor adds aft as well.
            SeaQuest4Sensor = new MagPreset("4-Sensor SeaQuest", "Starboard, Port, Aft and Vertical Magnetometers", "spav.png", "spavg.png")
            {
                GetDetailPanel = () => new SeaQuestEditor(), MagType = MagType.SeaQuest, Frame = FramePreset.SeaQuestStandard
            }.AddNode(SlotId.Starboard).AddNode(SlotId.Port).AddNode(SlotId.Aft).AddNode(SlotId.Vertical).AddNode(SlotId.Default, SeaQuestSensors);

            // Same slots as the 4-sensor SeaQuest; only the name, pictures, MagType and frame
            // differ.
            SeaQuest2 = new MagPreset("SeaQuest2", "3 axis gradiometer", "SQ2.png", "SQ2.png")
            {
                GetDetailPanel = () => new SeaQuestEditor(), MagType = MagType.SeaQuest2, Frame = FramePreset.SeaQuest2
            }.AddNode(SlotId.Starboard).AddNode(SlotId.Port).AddNode(SlotId.Aft).AddNode(SlotId.Vertical).AddNode(SlotId.Default, SeaQuestSensors);

            // Synapse presets set no MagType and add nodes by array slot letter: A alone for the
            // single node, A and B for the network array.
            Synapse1 = new MagPreset("Synapse", "Single node array", "MagPodArray.png", "MagPodArray.png")
            {
                GetDetailPanel = () => new DetailPanels.MagArrayDetails(), Frame = FramePreset.Synapse1
            }.AddNode(SlotId.A);

            Synapse2 = new MagPreset("Synapse", "Scalable network array", "MagPodArray.png", "MagPodArray.png")
            {
                GetDetailPanel = () => new DetailPanels.MagArrayDetails(), Frame = FramePreset.Synapse2
            }.AddNode(SlotId.A).AddNode(SlotId.B);
        }
    }
}
