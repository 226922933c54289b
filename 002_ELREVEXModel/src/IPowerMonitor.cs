/*
 * Declares a device connection that reports battery level and remaining time, updated from battery
 * readings.
 */
using ELREVEX.Infrastructure.VO;
using System.ComponentModel;

namespace ELREVEX.Model;

public interface IPowerMonitor : IDeviceConnection, INotifyPropertyChanged
{
    TimeSpan TimeRemaining { get; set; }

    double BatteryLevel { get; set; }
    void Update(BatteryReadingVO reading);

    BatteryReadingVO GetBatteryReadingVO();

}
