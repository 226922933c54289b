/*
 * Holds shared composite commands for communication setup; every execution is logged under the
 * field name before the registered child commands run.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public static class CommunicationCommands
    {
        public static CompositeCommand InitDeviceProxies = new LoggedCompositeCommand(nameof(InitDeviceProxies));
        public static CompositeCommand SetTxcvrApi = new LoggedCompositeCommand(nameof(SetTxcvrApi));
        public static CompositeCommand SetApi = new LoggedCompositeCommand(nameof(SetApi));
    }
}
