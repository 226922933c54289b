/*
 * Dialog for pressure sensor settings, holding its model and shown modally.
 */
namespace ELREVEX.Views.Dialogs.SetPressureSensor
{
    public interface ISetPressureSensorDialog
    {
        ISetPressureSensorDialogVM Model { get; set; }

        bool? ShowDialog();
    }
}
