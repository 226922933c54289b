/*
 * Shared composite commands for database and survey operations; each logs its field name, plus the
 * parameter if one is given, before the registered children run.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Not declared static like the other command holders, but every member is static, so instances
    /// add nothing.
    /// </summary>
    public class DatabaseCommands
    {
        public static CompositeCommand BackupCommand = new LoggedCompositeCommand(nameof(BackupCommand));
        public static CompositeCommand NewCommand = new LoggedCompositeCommand(nameof(NewCommand));
        public static CompositeCommand KillSurveyCommand = new LoggedCompositeCommand(nameof(KillSurveyCommand));
        public static CompositeCommand GetSurveysCommand = new LoggedCompositeCommand(nameof(GetSurveysCommand));
        public static CompositeCommand DetachSurveysCommand = new LoggedCompositeCommand(nameof(DetachSurveysCommand));
        public static CompositeCommand PrepareDatabaseCommand =
            new LoggedCompositeCommand(nameof(PrepareDatabaseCommand));
        public static CompositeCommand RestoreAndLoadDatabaseCommand =
            new LoggedCompositeCommand(nameof(RestoreAndLoadDatabaseCommand));
    }
}
