namespace ELREVEX.Model;

/// <summary>
/// Chooses the survey UTM zone. UtmZone is null until a zone is set.
/// </summary>
public interface IUtmZoneMaster
{
    int? UtmZone { get; }
    bool IsUtmZoneDeterminedByData { get; set; }

    // if defaultZone is null use last zone to see if we should use local zone
    void InitSurveyUtmZone(int? defaultZone = null);
    /// <summary>
    /// Uses zone 31 when no zone is passed.
    /// </summary>
    void InitSurveyUtmZoneFromDb(int newZone = 31);
}
