/*
 * Model for the pressure sensor dialog, acting on an IMag. It reads the current settings and
 * zeroes pressure. Calibration takes a preset flag, a preset number and a depth, and returns a
 * bool.
 */
using ELREVEX.Model;

namespace ELREVEX.Views.Dialogs.SetPressureSensor
{
    public interface ISetPressureSensorDialogVM
    {
        IMag Mag { get; set; }
        ISetPressureSensorDialog View { get; set; }

        bool SetPressureCalibration(bool presetSelected, int preset, int depth);
        void ZeroPressure();

        void GetPressureSensorSettings();
    }
}
