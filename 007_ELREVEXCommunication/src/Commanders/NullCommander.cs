/*
 * ICommander whose members do nothing: sends, pings and setup calls are empty, Protocol starts as
 * Protocols.Null, and PingCommand runs an empty action.
 */
using System;
using ELREVEX.Infrastructure.Mag;
using Prism.Commands;

namespace ELREVEX.Communication.Commanders;

public class NullCommander : ICommander
{
    public IDeviceProxy Proxy { get; set; }
    public DateTime TimeSettingParameter { get; set; }
    /// <summary>
    /// A fresh zero span on each read; setting TimeSettingParameter doesn't change it.
    /// </summary>
    public TimeSpan TimeSettingOffset => new();
    public NullCommander()
    {
    }

    public void Ping() { }

    public void InitCommands() { }

    public void SendText(string text) { }

    public void UnsubscribeFromMagEvents() { }
    public void UnregisterCommands() { }

    public void ReleaseResources() { }

    public Protocol Protocol { get; protected set; } = Protocols.Null;

    public DelegateCommand<object> PingCommand { get; } = new DelegateCommand<object>(_ => { });
}
