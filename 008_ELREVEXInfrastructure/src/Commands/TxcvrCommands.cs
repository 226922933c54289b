using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// A Command is a loosely-coupled control for messaging UI elements using MVVM.
    /// An EventArgument is only sent when needed.
    /// CleanArchitecture Commands are LoggedCompositeCommands (subclass of CompositeCommand), which means that you can
    /// Subscribe and Unsubscribe message handlers by thread.
    /// public interface ICompositeCommand: ICommand
    /// https://github.com/PrismLibrary/Prism/blob/master/src/Wpf/Prism.Wpf/ICommand/CompositeCommand.cs
    /// </summary>
    public static class TxcvrCommands
    {
        /// <summary>
        /// Single control character used as the transceiver sync code; it is kept as a string so it
        /// can be concatenated directly into outgoing text.
        /// </summary>
        public static string TxcvrSyncCode = char.ToString('\x14');

        /// <summary>
        /// Like the survey commands, these are shared static instances logged under their field
        /// names, so every registered handler sees each execution.
        /// </summary>
        public static CompositeCommand CancelCommand = new LoggedCompositeCommand(nameof(CancelCommand));
        public static CompositeCommand GetTxcvrStatus = new LoggedCompositeCommand(nameof(GetTxcvrStatus));
        public static CompositeCommand SetPowerOff = new LoggedCompositeCommand(nameof(SetPowerOff));
        public static CompositeCommand SetPowerOn = new LoggedCompositeCommand(nameof(SetPowerOn));
        /// <summary>
        /// TogglePower exists alongside explicit SetPowerOn and SetPowerOff, so a handler must not
        /// assume the resulting state from the command alone.
        /// </summary>
        public static CompositeCommand TogglePower = new LoggedCompositeCommand(nameof(TogglePower));
        public static CompositeCommand GetVersionInfo = new LoggedCompositeCommand(nameof(GetVersionInfo));
        public static CompositeCommand SetTime = new LoggedCompositeCommand(nameof(SetTime));
        public static CompositeCommand GetTime = new LoggedCompositeCommand(nameof(GetTime));
        public static CompositeCommand Ping = new LoggedCompositeCommand(nameof(Ping));
        public static CompositeCommand GetAllStatusInfo = new LoggedCompositeCommand(nameof(GetAllStatusInfo));
    }
}
