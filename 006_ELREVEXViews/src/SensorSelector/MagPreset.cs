/*
 * Defines the magnetometer sensor presets that the sensor selector offers. Each preset is a
 * MagStructure built only inside this class through private constructors, which fill in display
 * text, defaults and image paths, and through chained AddNode calls that place sensors in slots.
 * Presets calls InitPresets to fill the static preset fields, then returns a fresh list of a
 * subset of them. Each preset also carries a factory for its own detail panel, which the editor
 * calls whenever that preset is selected.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Dynamic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.SensorSelector
{
    using Mag = ELREVEX.Infrastructure.Mag;

    public partial class
        MagPreset : MagStructure
    {
        /// <summary>
        /// Called once per selection by the editor to build a new detail panel; unless a preset
        /// sets its own factory, it returns an empty UserControl.
        /// </summary>
        public Func<UserControl> GetDetailPanel
        {
            get; set;
        } = () => new UserControl();

        #region Presets

        /// <summary>
        /// The getter builds a new list on every access, so changes a caller makes to the returned
        /// list are not kept.
        /// </summary>
        public static List<ELREVEX.Infrastructure.Mag.SensorType> OptionalSensors
        {
            get => new List<ELREVEX.Infrastructure.Mag.SensorType> {Mag.SensorType.GPS, Mag.SensorType.Pressure, Mag.SensorType.Imu, Mag.SensorType.Altimeter};
        }

        public static bool IsOptional(ELREVEX.Infrastructure.Mag.SensorType sensorType)
        {
            return OptionalSensors.Contains(sensorType);
        }

        private static List<MagPreset> presets;

        /// <summary>
        /// Assigned by InitPresets; only the ones named in GetPresets are offered through Presets.
        /// </summary>
        public static MagPreset SeaSpy,
                                SeaSpyWithImu,
                                AuvExplorer,
                                AuvExplorer2,
                                AuvSynapseGrad,
                                GemDrone,
                                AuvHorizontalGradiometer,
                                SeaSpyHorizontalGradiometer,
                                SeaSpyLongitudinalGradiometer,
                                SeaQuest2Sensor,
                                SeaQuest3Sensor,
                                SeaQuest4Sensor,
                                SeaSpyLongGradWithVectorMag,
                                SeaSpyWithVectorMag,
                                Synapse1,
                                Synapse2,
                                SeaQuest2,
                                MultiPortSynapse;

        /// <summary>
        /// Private constructors mean instances can only be made inside this class, so the set of
        /// presets is fixed.
        /// </summary>
        private MagPreset() // Disable public constructor, to make static presets only
        {
        }

        /// <summary>
        /// Starts every preset as a boat-towed pod-array gradiometer with GPS allowed and the
        /// altimeter option hidden. For example, imageName "a.png" gives ImageSource
        /// ".../SensorSelector/MagImages/a.png", a WPF pack URI into the Views assembly.
        /// </summary>
        private MagPreset(string name, string description, string imageName, string gpsImageName)
        {
            Name = name;
            Description = description;
            MagType = MagType.PodArray;
            Vehicle = Vehicle.Boat;
            IsGradiometer = true;
            ShowAltimeterOption = false;
            IsGpsAllowed = true;
            ImageSource = "pack://application:,,,/Views;component/SensorSelector/MagImages/" + imageName;
            GpsImageSource = "pack://application:,,,/Views;component/SensorSelector/MagImages/" + gpsImageName;
        }

        public Mag.Frame DefaultFrame { get; set; }

        public string GpsImageSource { get; set; }

        public bool IsGpsAllowed { get; set; }

        public bool IsDeprecated { get; set; }

        #endregion

        #region Constructor Helpers

        public static List<MagPreset> Presets
        {
            get => GetPresets();
        }

        /// <summary>
        /// Calls InitPresets first so the fields are filled, then returns a new list each call. The
        /// order here is the order callers receive, and fields such as SeaSpyWithImu or Synapse1
        /// are left out.
        /// </summary>
        private static List<MagPreset> GetPresets()
        {
            InitPresets();
            return new List<MagPreset>
                   {
                       Synapse2,
                       SeaSpy,
                       SeaSpyHorizontalGradiometer,
                       SeaSpyLongitudinalGradiometer,
                       AuvExplorer,
                       AuvExplorer2,
                       SeaQuest2,
                       SeaQuest2Sensor,
                       SeaQuest3Sensor,
                       SeaQuest4Sensor,
                       GemDrone
                   };
        }

        public bool ShowAltimeterOption { get; set; }

        #endregion

        #region Constructor Helpers

        /// <summary>
        /// Wraps a single sensor type, which defaults to Mag, in a one-element array; returning
        /// this lets preset definitions chain several AddNode calls.
        /// </summary>
        protected MagPreset AddNode(int slotId, Mag.SensorType sensorType = Mag.SensorType.Mag)
        {
            base.AddNode(slotId, new[] { sensorType });
            return this;
        }

        protected MagPreset AddNode(int slotId, Mag.SensorType[] sensorTypes)
        {
            base.AddNode(slotId, sensorTypes);
            return this;
        }

        protected MagPreset AddNode(string serialNumber, int slotId, Mag.SensorType[] sensorTypes)
        {
            base.AddNode(serialNumber, slotId, sensorTypes);
            return this;
        }

        #endregion
    }
}
