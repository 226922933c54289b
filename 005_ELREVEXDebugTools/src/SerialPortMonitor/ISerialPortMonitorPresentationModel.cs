using System.Windows;
using ELREVEX.Infrastructure;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// The terminal's presentation model: which device it shows, whether keystrokes reach it, and
    /// its window.
    /// </summary>
    public interface ISerialPortMonitorPresentationModel
    {
        ISerialPortMonitorView View { get; set; }
        Window WindowView { get; }
        string Title { get; set; }
        DeviceType DeviceType { get; set; }
        LoggedDeviceOptionVM LoggedDevice { get; set; }
        bool AllowTwoWay { get; set; }
        bool IsTwoWay { get; set; }
        bool IsRaw { get; set; }
        bool IsLoggingSentData { get; set; }
        string WarningMessage { get; set; }

        void ShowInWindow();
        void SendKeyStroke(string s);
        void SendToLog(string s);
        void SetLogFilename(string logFileName);
        string GetNextTestLogFilename();
    }
}
