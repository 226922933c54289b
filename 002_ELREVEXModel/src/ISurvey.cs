using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// The open survey: name, times, bounds, database and UTM zone.
/// </summary>
public interface ISurvey
{
    string SurveyName { get; set; }
    GeoBounds Bounds { get; set; }
    DateTime StartTime { get; set; }
    DateTime EndTime { get; set; }
    string DatabaseName { get; set; }
    string Location { get; set; }
    bool IsLoaded { get; set; }

    /// <summary>
    /// Gets the UTM zone from the survey.
    /// There are AcqUTMZone and DefaultUTMZone fields on the Survey table.
    /// Sometimes only one is defined; sometimes both are which means that the survey spanned a zone border.
    /// The AcqUTM field may hold the appropriate zone, or it may be zero.
    /// If one of them doesn't have an appropriat UTM zone in it, use the other one.
    /// </summary>
    int? UtmZone { get; }

    /// <summary>
    /// Load an opened survey from the db.
    /// </summary>
    void Load();
    void UpdateSurvey(SurveyVO survey);
    void DeleteSurvey(SurveyVO survey);
    /// <summary>
    /// Overload without an argument saves the current state.
    /// </summary>
    void UpdateSurvey();
    SurveyVO ToSurveyVO();
    GeoBounds GetSurveyBounds();
    /// <summary>
    /// Refreshes start and end times from stored data.
    /// </summary>
    void UpdateSurveyDates();

    /// <summary>
    /// Sets surveyvo's utm zone to first containing gps zone, if any.
    /// Uses FixesTable
    /// </summary>
    void LoadSurveyUtmZoneFromDb();

    /// <summary>
    /// Computes and stores bounds; GetSurveyBounds only returns them.
    /// </summary>
    void SetSurveyBounds();
}
