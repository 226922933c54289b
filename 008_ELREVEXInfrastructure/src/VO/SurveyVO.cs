/*
 * Holds a survey's name, place, time span, surveyor, notes, database name and reading count, with
 * Copy and Clone to duplicate them.
 */
namespace ELREVEX.Infrastructure.VO;

[Serializable]
public class SurveyVO
{
    #region Constructors 

    /// <summary>
    /// Strings start empty rather than null. UtcNow is read twice, so StartTime and EndTime can
    /// differ by a few ticks.
    /// </summary>
    public SurveyVO()
    {
        this.SurveyName = "";
        this.Surveyor = "";
        this.StartTime = DateTime.UtcNow;
        this.EndTime = DateTime.UtcNow;
        this.Location = "";
        this.Notes = "";
        this.DatabaseName = "";
        this.MagReadingCount = 0;
    }

    /// <summary>
    /// rowCount is stored as MagReadingCount, and IsBob4Survey is left false.
    /// </summary>
    public SurveyVO(string  surveyName, string location, DateTime startTime, DateTime endTime,
                           string  surveyor,   string notes,    string databaseName,          int rowCount)
    {
        this.SurveyName = surveyName;
        this.Location = location;
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.Surveyor = surveyor;
        this.Notes = notes;
        this.DatabaseName = databaseName;
        this.MagReadingCount = rowCount;
    }

    #endregion Constructors

    #region Public Properties

    public string SurveyName { get; set; }

    public string Location { get; set; }

    /// <summary>
    /// Stored as given, so unlike ReadingVO the kind is not forced to UTC.
    /// </summary>
    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public string Surveyor { get; set; }

    public string Notes { get; set; }

    /// <summary>
    /// SurveyCollection.InsertDistinct treats surveys with the same DatabaseName as duplicates.
    /// </summary>
    public string DatabaseName { get; set; }

    public int MagReadingCount { get; set; }

    public bool IsBob4Survey { get; set; }

    #endregion Public Properties

    #region Public methods

    /// <summary>
    /// Copies the same eight properties as Clone. Neither copies IsBob4Survey, so a copy keeps its
    /// own flag and a clone gets false.
    /// </summary>
    public void Copy(SurveyVO svo)
    {
        this.SurveyName = svo.SurveyName;
        this.Surveyor = svo.Surveyor;
        this.StartTime = svo.StartTime;
        this.EndTime = svo.EndTime;
        this.Location = svo.Location;
        this.Notes = svo.Notes;
        this.DatabaseName = svo.DatabaseName;
        this.MagReadingCount = svo.MagReadingCount;
    }


    public SurveyVO Clone() =>
        new SurveyVO
        {
            SurveyName = this.SurveyName,
            Surveyor = this.Surveyor,
            StartTime = this.StartTime,
            EndTime = this.EndTime,
            Location = this.Location,
            Notes = this.Notes,
            DatabaseName = this.DatabaseName,
            MagReadingCount = this.MagReadingCount,
        };


    #endregion Public methods
}
