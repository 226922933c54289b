namespace ELREVEX.Infrastructure.VO;

/// <summary>
///     SurveyLineVO is a lightweight class representing data from a record in a database survey Line table.
///     It is used for passing survey line info through functions that don't need more information.
/// </summary>
[Serializable]
public class SurveyLineVO
{
    public const int UnknownId = -1;

    private string _lineName;

    /// <summary>
    /// Starts with the widest possible range, from MinValue to MaxValue.
    /// </summary>
    private DateTime _start = DateTime.MinValue;
    private DateTime _end = DateTime.MaxValue;

    public double LineMean { get; set; } = double.NaN;

    public SurveyLineVO()
    {
        this.Id = UnknownId; // set uknown to -1
    }

    public SurveyLineVO(int lineID, string lineName, DateTime startDateTime, DateTime endDateTime)
    {
        this.Id = lineID;
        this.LineName = lineName;

        // The constructor orders the arguments before assigning them, so the setters see a valid
        // pair.
        if (startDateTime < endDateTime)
        {
            this.Start = startDateTime;
            this.End = endDateTime;
        }
        else
        {
            this.Start = endDateTime;
            this.End = startDateTime;
        }
    }

    public override string ToString() => "Survey Line: " + this.LineName;

    public int Id { get; set; }

    public string LineName { 
        get => _lineName;

        set => _lineName = value;
    }

    /// <summary>
    ///     The Date and Time of the survey line start or beginning.
    /// </summary>
    public DateTime Start
    {
        get => this._start;

        set
        {
            // If the new start is not before End, the old End becomes Start and the value becomes
            // End. With End at 10:00, setting Start to 11:00 gives 10:00–11:00.
            if (value < this._end)
            {
                this._start = value;
            }
            else
            {
                this._start = _end;
                _end = value;
            }
        }
    }

    /// <summary>
    ///     The Date and Time of the survey line end or completion.
    /// </summary>
    public DateTime End
    {
        get => this._end;

        set
        {
            // If the new end is not after Start, the values swap the same way. Setting End equal
            // to Start leaves both equal.
            if (value > this._start)
            {
                this._end = value;
            }
            else
            {
                this._end = _start;
                _start = value;
            }
        }
    }

    /// <summary>
    /// Gets a DateRange object corresponding to Start and End of this.
    /// </summary>
    public DateRange DateRange => new DateRange(this.Start, this.End);

    /// <summary>
    /// Gets or sets the GeoPoint corresponding to the position of survey vessel at this.Start.
    /// </summary>
    public GeoPoint StartPosition { get; set; }

    /// <summary>
    /// Gets or sets the GeoPoint corresponding to the position of survey vessel at this.End.
    /// </summary>
    public GeoPoint EndPosition { get; set; }

    /// <summary>
    /// Creates and returns a copy of this SurveyLineVO
    /// </summary>
    public SurveyLineVO Clone() => (SurveyLineVO)this.MemberwiseClone();

    /// <summary>
    ///     Sets the Start and End of Line VO given two DateTimes, smaller becomes Start and larger becomes end.
    /// </summary>
    /// <param name="date1">
    ///     DateTime to be compared
    /// </param>
    /// <param name="date2">
    ///     DateTime to be compared
    /// </param>
    public void SetRange(DateTime date1, DateTime date2)
    {
        // Sorting first and assigning the fields directly keeps the previous range from mixing
        // into the result.
        if (date1 > date2)
            Utils.Swap(ref date1, ref date2);

        this._start = date1;
        this._end = date2;
    }

    /// <summary>
    /// Checks whether the time lies between Start and End.
    /// </summary>
    /// <param name="time">The time to look for.</param>
    /// <returns></returns>
    public bool Contains(DateTime time) => this.Start <= time && time <= this.End;
}
