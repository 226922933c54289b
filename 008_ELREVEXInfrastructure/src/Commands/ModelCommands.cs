/*
 * Shared composite commands for loading or creating the model, including a load variant that takes
 * lists; each logs its field name.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands;

public class ModelCommands
{

    public static CompositeCommand LoadCommand = new LoggedCompositeCommand(nameof(LoadCommand));
    public static CompositeCommand LoadCommandFromLists = new LoggedCompositeCommand(nameof(LoadCommandFromLists));

    public static CompositeCommand NewCommand = new LoggedCompositeCommand(nameof(NewCommand));
}
