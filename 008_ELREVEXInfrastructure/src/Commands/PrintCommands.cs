/*
 * Shared composite commands for real-time printing: start, stop, cancel, and adding a marker while
 * printing; each logs its field name before its registered children run.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public static class PrintCommands
    {
        public static CompositeCommand StartRealTimePrintCommand = new LoggedCompositeCommand(nameof(StartRealTimePrintCommand));
        public static CompositeCommand StopRealTimePrintCommand = new LoggedCompositeCommand(nameof(StopRealTimePrintCommand));
        public static CompositeCommand CancelRealTimePrintCommand = new LoggedCompositeCommand(nameof(CancelRealTimePrintCommand));

        public static CompositeCommand AddRealtimePrinterMarkerCommand =
            new LoggedCompositeCommand(nameof(AddRealtimePrinterMarkerCommand));
    }
}
