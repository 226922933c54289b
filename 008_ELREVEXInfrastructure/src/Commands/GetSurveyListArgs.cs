/*
 * Extends the progress-report setup arguments with a boolean flag and a survey list that starts
 * empty, so it is never null by default.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Commands;

public class GetSurveyListArgs : ProgressReportSetupArgs
{
    public bool MoveLegacySurveys { get; set; }
    public List<SurveyVO> Surveys { get; set; } = new List<SurveyVO>();
}
