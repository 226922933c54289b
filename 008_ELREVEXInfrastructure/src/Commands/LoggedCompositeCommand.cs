/*
 * A Prism composite command that writes a timestamped log line naming itself before delegating to
 * the base Execute.
 */
using ELREVEX.Infrastructure.Logging;
using Prism.Commands;
using System;

namespace ELREVEX.Infrastructure.Commands
{
    public class LoggedCompositeCommand : CompositeCommand
    {
        public LoggedCompositeCommand(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; init; }

        public override void Execute(object parameter)
        {
            // A null parameter adds nothing after the name; otherwise the parameter's ToString
            // text follows "with".
            string withParm = parameter != null ? $"with {parameter}" : "";
            // The time is UTC, formatted to milliseconds, and the line is written under the
            // Command log category.
            Logger.WriteLine($"[{DateTime.UtcNow:HH:mm:ss.fff}] {CommandName} {withParm}", LogCategory.Command);
            base.Execute(parameter);
        }
    }
}
