using System.Windows;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// The window a terminal is shown in on its own; its content is the monitor view.
    /// </summary>
    public class SerialPortMonitorWindow : Window
    {
        public SerialPortMonitorWindow()
        {
            Title = "Terminal Window";
            Width = 600;
            Height = 400;
        }
    }
}
