/*
 * Model for firmware flashing, paired with its view and shown on demand.
 */
namespace ELREVEX.Views.FirmwareFlasher
{
    public interface IFirmwareFlasherPresentationModel
    {
        IFirmwareFlasherView View { get; set; }

        void Show();
    }
}
