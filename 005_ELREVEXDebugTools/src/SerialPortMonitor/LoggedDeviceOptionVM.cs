/*
 * Bindable view model for one device that a monitor can log, with change-notifying
 * DeviceDescriptor, DisplayName and IsConnected properties generated from the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using System;

namespace ELREVEX.DebugTools.SerialPortMonitor;

public partial class LoggedDeviceOptionVM
    : ObservableObject
{
    [ObservableProperty]private IDeviceDescriptor _deviceDescriptor;
    public Guid ProxyId => _deviceDescriptor?.ProxyId ?? Guid.Empty;
    [ObservableProperty]private string _displayName;
    [ObservableProperty]private bool _isConnected;

    /// <summary>
    /// Placeholder entry meaning no device, shown as "None" and marked connected.
    /// </summary>
    public static LoggedDeviceOptionVM NullOption()
    {
        return new LoggedDeviceOptionVM()
        {
            DeviceDescriptor = ELREVEX.Infrastructure.Device.DeviceDescriptor.GetNullDescriptor(),
            DisplayName = "None",
            IsConnected = true
        };
    }
}
