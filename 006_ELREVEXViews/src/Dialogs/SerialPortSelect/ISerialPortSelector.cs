/*
 * View side of the serial port selector, linked to its model. Its methods refresh the device
 * lists, the selected port type, the COM or USB port selection, the connection indicators and a
 * data activity pulse.
 */
namespace ELREVEX.Views.Dialogs.SerialPortSelect
{
    public interface ISerialPortSelector
    {
        ISerialPortSelectorPresentationModel Model { get; set; }
        void RefreshDeviceLists();
        void UpdateSelectedPortType();
        void Show();
        void UpdateConnectionIndicators();
        void DataPulse();

        void UpdateComPortSelection(string comPortName);
        void UpdateUsbPortSelection(string usbPortName);
    }
}
