/*
 * Setup for a new survey: a required survey value object and an optional mag structure.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Commands;

public class NewSurveyArgs : ProgressReportSetupArgs
{
    public SurveyVO SurveyVO { get; set; } = null!;
    public MagStructure? MagStructure { get; set; }
}
