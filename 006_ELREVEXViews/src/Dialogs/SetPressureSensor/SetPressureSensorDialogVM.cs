/*
 * View model for the pressure sensor dialog. It builds the preset labels from the mag structure,
 * makes itself the view's Model, and immediately requests the current sensor scale. Each action
 * runs static MagCommands, and reading or calibrating first stops sampling.
 */
using System.Collections.Generic;

using CoreInfrastructure = ELREVEX.Infrastructure;
using ELREVEX.Model;

namespace ELREVEX.Views.Dialogs.SetPressureSensor
{
    public class SetPressureSensorDialogVM : ISetPressureSensorDialogVM
    {
        public SetPressureSensorDialogVM(IMag mag, ISetPressureSensorDialog view)
        {
            Mag = mag;
            View = view;
            // PressurePresets raises no change notification here, so it is filled before the view
            // model becomes the view's DataContext.
            InitPresets();
            View.Model = this;
            GetPressureSensorSettings();
        }

        #region ISetPressureSensorDialogVM Members

        public List<string> PressurePresets { get; set; }

        public IMag Mag { get; set; }

        public ISetPressureSensorDialog View { get; set; }


        public bool SetPressureCalibration(bool presetSelected, int preset, int depth)
        {
            CoreInfrastructure.Commands.MagCommands.StopSampling.Execute(null);

            // The model's prompt response is set to "Y" before either calibration command runs.
            Mag.CalibratePressureSensorPromptResponse = "Y";

            if (presetSelected)
            {
                // The preset number travels through the model property. The typed depth, by
                // contrast, is passed as the command parameter.
                Mag.PressureSensorPresetParameter = preset;
                CoreInfrastructure.Commands.MagCommands.SetDepthSensorScale.Execute(null);
            }
            else
            {
                CoreInfrastructure.Commands.MagCommands.SetDepthSensorForCurrentDepth.Execute(depth);
            }

            // This returns true regardless of what the commands did.
            return true;
        }

        public void GetPressureSensorSettings()
        {
            CoreInfrastructure.Commands.MagCommands.StopSampling.Execute(null);

            CoreInfrastructure.Commands.MagCommands.GetDepthSensorScale.Execute(null);
        }

        public void ZeroPressure()
        {
            // Unlike the other two actions, zeroing does not stop sampling first.
            CoreInfrastructure.Commands.MagCommands.ZeroDepthSensor.Execute(null);
        }

        #endregion

        void InitPresets()
        {
            PressurePresets = new List<string>();
            // Magnetometers get six entries and other structures four. In both lists the last
            // entry is "Calibrate".
            if (Mag.Structure.IsMagnetometer)
            {
                PressurePresets.Add("100psi (60m)");
                PressurePresets.Add("500psi (300m) STANDARD");
                PressurePresets.Add("2500psi (1000m)");
                PressurePresets.Add("5000psi (3500m)");
                PressurePresets.Add("10000psi (6000m)");
                PressurePresets.Add("Calibrate");
            }
            else
            {
                PressurePresets.Add("500psi (300m)");
                PressurePresets.Add("2500psi (1000m)");
                PressurePresets.Add("5000psi (3500m)");
                PressurePresets.Add("Calibrate");
            }
        }
    }
}
