/*
 * Shared composite commands for a repeater link: choosing a serial port, connecting, disconnecting
 * and sending.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public class RepeaterCommands
    {
        public static CompositeCommand SetSerialPortCommand = new LoggedCompositeCommand(nameof(SetSerialPortCommand));
        public static CompositeCommand ConnectCommand = new LoggedCompositeCommand(nameof(ConnectCommand));
        public static CompositeCommand DisconnectCommand = new LoggedCompositeCommand(nameof(DisconnectCommand));
        public static CompositeCommand SendCommand = new LoggedCompositeCommand(nameof(SendCommand));
    }
}
