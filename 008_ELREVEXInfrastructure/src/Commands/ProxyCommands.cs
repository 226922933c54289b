/*
 * Shared composite commands for device proxies, covering serial port choice, connection, ping and
 * free text.
 */
using ELREVEX.Infrastructure.Device;
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands;

public static class ProxyCommands
{
    public static CompositeCommand SetSerialPort = new LoggedCompositeCommand(nameof(SetSerialPort));
    public static CompositeCommand Connect = new LoggedCompositeCommand(nameof(Connect));
    public static CompositeCommand Disconnect = new LoggedCompositeCommand(nameof(Disconnect));
    /// <summary>
    /// DisconnectAll is its own instance, so children registered on Disconnect are not run by it.
    /// </summary>
    public static CompositeCommand DisconnectAll = new LoggedCompositeCommand(nameof(DisconnectAll));
    public static CompositeCommand Ping = new LoggedCompositeCommand(nameof(Ping));
    /// <summary>
    /// Logs under the same name as MagCommands.SendText, so the log text alone does not tell the
    /// two apart.
    /// </summary>
    public static CompositeCommand SendText = new LoggedCompositeCommand(nameof(SendText));
}
