namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// The terminal view: shows the sent and received lines its presentation model hands it.
    /// </summary>
    public interface ISerialPortMonitorView
    {
        ISerialPortMonitorPresentationModel Model { get; set; }

        void LogSentData(string prefix, string rawMsg);

        void LogRecdData(string prefix, string rawMsg);
    }
}
