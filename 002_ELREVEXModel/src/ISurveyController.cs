using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Contains business logic for interacting with the canister s database, using survey, gpsreading, etc.
/// </summary>
public interface ISurveyController
{
    /// <summary>
    /// Returns whether the survey database was removed.
    /// </summary>
    Boolean KillSurveyDatabase(SurveyVO survey);

    /// <summary>
    /// Switches to the named database, reporting progress and honouring cancellation.
    /// </summary>
    void UseSurvey(string databaseName, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);


    void RecalcLayback(RecalcLaybackCommandArgs laybackInfo);

    /// <summary>
    /// Builds a new survey database for the given structure and returns the stored survey.
    /// </summary>
    SurveyVO CreateSurveyDatabase(SurveyVO survey, MagStructure stru,
        IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);

    /// <summary>
    /// Returns whether stored surveys must be moved before use.
    /// </summary>
    Boolean RelocateSurveysRequired();

    /// <summary>
    /// Provides a collection of surveys in the db
    /// </summary>
    SurveyCollection SurveyCollection { get; }
}
