namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// A target whose time window is the inherited date range.
/// </summary>
public class TargetVO : DateRange
{
    private DateTime? _targetTime;

    #region Constructors 

    /// <summary>
    /// The default range covers all time, and Id -1 marks a target not yet stored.
    /// </summary>
    public TargetVO()
        : base(DateTime.MinValue, DateTime.MaxValue)
    {
        this.Id = -1;
    }


    public TargetVO(int id, string name, DateTime start, DateTime end, string notes, GeoPoint location)
        : base(start, end)
    {
        this.Id = id;

        this.Name = name;

        this.Notes = notes;
        this.Location = location;
    }

    #endregion Constructors

    #region Public Properties

    public string Notes { get; set; }

    public int Id { get; set; }

    public string Name { get; set; }

    public DateTime TargetTime
    {
        // Until a time is set, TargetTime follows the range Center, so it moves whenever the range
        // changes.
        get => _targetTime ?? Center;
        set => _targetTime = value;
    }

    public GeoPoint Location { get; set; }

    #endregion Public Properties

    #region Public methods

    /// <summary>
    ///     Get or sets a <see cref="DateRange" /> corresponding to the <see cref="Start" /> and
    ///     <see cref="DateRange.End" /> properties.
    /// </summary>
    public DateRange DateRange
    {
        get => new DateRange(this.Start, this.End);
        // A null range is ignored.
        set => this.SetRange(value);
    }


    /// <summary>
    ///     Clones the TargetVO
    /// </summary>
    /// <returns>
    ///     Returns an instance of a cloned TargetVO
    /// </returns>
    public TargetVO Clone() => (TargetVO)this.MemberwiseClone();


    /// <summary>
    ///     Sets the start time and end times to the Start and End values of the given DateRange
    /// </summary>
    /// <param name="range">
    ///     A valid DateRange
    /// </param>
    /// <returns>
    /// </returns>
    public TargetVO SetRange(DateRange range)
    {
        // Returns this so calls can be chained; a null range leaves the target unchanged.
        if (range == null)
            return this;

        // The values are assigned Start first and then End, and the order checks are left to the
        // inherited setters.
        this.Start = range.Start;
        this.End = range.End;

        return this;
    }


    /// <summary>
    ///     Sets the TargetStart and TargetEnd times.  Will rearrange arguments if they need to be reordered.
    /// </summary>
    /// <param name="date1">
    ///     One of the two time to use use
    /// </param>
    /// <param name="date2">
    ///     One of the two time to use use
    /// </param>
    /// <returns></returns>
    public TargetVO SetRange(DateTime date1, DateTime date2)
    {
        // The arguments are swapped so that Start is always the earlier time.
        if (date1 > date2)
            Utils.Swap(ref date1, ref date2);

        this.Start = date1;
        this.End = date2;

        return this;
    }

    #endregion Public methods
}
