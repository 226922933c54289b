/*
 * Unregisters every command that a Prism CompositeCommand holds.
 */
using System.Linq;
using Prism.Commands;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class CompositeCommandExtensions
{
    public static void UnregisterAll(this CompositeCommand compositeCommand)
    {
        // Walking a ToList snapshot keeps the removals from changing the sequence being iterated.
        foreach (var command in compositeCommand.RegisteredCommands.ToList())
            compositeCommand.UnregisterCommand(command);
    }
}
