/*
 * Holds two application-wide composite commands for derived series; each logs its own field name
 * every time it executes.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public static class AnalysisCommands
    {
        public static CompositeCommand AddDerivedSeries = new LoggedCompositeCommand(nameof(AddDerivedSeries));
        public static CompositeCommand DeleteDerivedSeries = new LoggedCompositeCommand(nameof(DeleteDerivedSeries));
    }
}
