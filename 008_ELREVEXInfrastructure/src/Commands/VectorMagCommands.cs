/*
 * Declares a fixed set of shared Prism composite commands, each a LoggedCompositeCommand named
 * after its own field through nameof, so senders and handlers that use the same static field meet
 * on one instance.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public static class VectorMagCommands
    {
        /// <summary>
        /// None of these fields is readonly, so assigning a new instance would leave the handlers
        /// already registered on the old one unreachable through this field.
        /// </summary>
        public static CompositeCommand SetSerialPortCommand = new LoggedCompositeCommand(nameof(SetSerialPortCommand));
        public static CompositeCommand ConnectCommand = new LoggedCompositeCommand(nameof(ConnectCommand));
        public static CompositeCommand DisconnectCommand = new LoggedCompositeCommand(nameof(DisconnectCommand));
        public static CompositeCommand SendRawMagCommandCommand = new LoggedCompositeCommand(nameof(SendRawMagCommandCommand));
        public static CompositeCommand GetTimeCommand = new LoggedCompositeCommand(nameof(GetTimeCommand));
        public static CompositeCommand SetTimeCommand = new LoggedCompositeCommand(nameof(SetTimeCommand));
        public static CompositeCommand SynchronizeMagCommand = new LoggedCompositeCommand(nameof(SynchronizeMagCommand));
        public static CompositeCommand StopImuCommand = new LoggedCompositeCommand(nameof(StopImuCommand));
        public static CompositeCommand StartImuCommand = new LoggedCompositeCommand(nameof(StartImuCommand));
        public static CompositeCommand StopFluxGateMagCommand = new LoggedCompositeCommand(nameof(StopFluxGateMagCommand));
        public static CompositeCommand StartFluxGateMagCommand = new LoggedCompositeCommand(nameof(StartFluxGateMagCommand));
        /// <summary>
        /// Start and stop pairs such as StartSamplingCommand and StopSamplingCommand are separate
        /// instances, so a handler must register with each one it serves.
        /// </summary>
        public static CompositeCommand StopSamplingCommand = new LoggedCompositeCommand(nameof(StopSamplingCommand));
        public static CompositeCommand StartSamplingCommand = new LoggedCompositeCommand(nameof(StartSamplingCommand));
    }
}
