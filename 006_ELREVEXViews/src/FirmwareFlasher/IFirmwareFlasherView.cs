using System;

namespace ELREVEX.Views.FirmwareFlasher {
    /// <summary>
    /// Only the window members the presentation layer calls.
    /// </summary>
    public interface IFirmwareFlasherView {
        Nullable<bool> ShowDialog();
        void Close();
    }
}
