/*
 * Base reading with UTC-marked reading and system times, plus a shared Null reading used as a
 * sentinel.
 */
namespace ELREVEX.Infrastructure.VO;

public class ReadingVO
{
    private static ReadingVO _nullReading;
    private DateTime _readingTime;
    private DateTime _systemTime;

    public ReadingVO()
    {
        this.ReadingTime = DateTime.UtcNow;
        this.SystemTime = DateTime.UtcNow;
    }

    /// <summary>
    /// Only the reading time comes from the caller, and SystemTime is set to the moment of
    /// construction.
    /// </summary>
    public ReadingVO(DateTime readingTime)
    {
        this.ReadingTime = readingTime;
        this.SystemTime = DateTime.UtcNow;
    }

    public DateTime ReadingTime
    {
        get => this._readingTime;
        set => this._readingTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    public DateTime SystemTime
    {
        get => this._systemTime;
        set => this._systemTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    /// <summary>
    ///  Singleton
    /// </summary>
    public static ReadingVO Null
    {
        // Created once on first access, with both times set to DateTime.MinValue.
        get
        {
            if (_nullReading == null)
                _nullReading = new ReadingVO(DateTime.MinValue)
                {
                    SystemTime = DateTime.MinValue
                };

            return _nullReading;
        }
    }

    /// <summary>
    /// Unless a subclass overrides Equals, this is reference equality. So only the Null instance
    /// itself counts, and another reading at MinValue does not.
    /// </summary>
    public virtual bool IsNull() => Equals(Null);
}
