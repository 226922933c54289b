using ELREVEX.Infrastructure;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// A logger of one device's serial traffic to its daily log file; registered unnamed for the
    /// timestamped log and as "Raw" for the raw log.
    /// </summary>
    public interface ISerialPortMonitor
    {
        void Initialize(IDeviceDescriptor deviceDescriptor, bool isRaw = false);
    }
}
