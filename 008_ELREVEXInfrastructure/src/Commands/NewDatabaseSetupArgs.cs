/*
 * Setup for creating a database: a required survey and an optional mag structure, plus inherited
 * progress reporting.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Commands
{
    public class NewDatabaseSetupArgs : ProgressReportSetupArgs
    {
        public SurveyVO Survey { get; set; } = null!;
        public MagStructure? MagStructure { get; set; }
    }
}
