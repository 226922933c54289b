/*
 * Holds the three shared composite commands for the GPS connection; each logs its field name when
 * executed.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands;

public static class GPSCommands
{
    public static CompositeCommand SetSerialPortCommand = new LoggedCompositeCommand(nameof(SetSerialPortCommand));
    public static CompositeCommand ConnectCommand = new LoggedCompositeCommand(nameof(ConnectCommand));
    public static CompositeCommand DisconnectCommand = new LoggedCompositeCommand(nameof(DisconnectCommand));
}
