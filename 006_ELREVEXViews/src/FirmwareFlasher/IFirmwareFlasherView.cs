/*
 * Lets a caller attach a presentation model, show the flasher modally and close it.
 */
using System.Windows;

namespace ELREVEX.Views.FirmwareFlasher
{
    public interface IFirmwareFlasherView
    {
        IFirmwareFlasherPresentationModel Model { get; set; }

        bool? ShowDialog();

        void Close();
    }
}
