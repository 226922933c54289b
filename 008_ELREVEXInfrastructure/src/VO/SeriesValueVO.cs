namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// One numeric value of a series, linked to a device reading by DevReadingId.
/// </summary>
public class SeriesValueVO
{
    private double? _value;

    /// <summary>
    /// Unique Id in the database
    /// </summary>
    public int? Id { get; set; }

    /// <summary>
    /// Unique Id for joining to the reading
    /// </summary>
    public int DevReadingId { get; set; }

    public int SeriesId { get; set; }

    /// <summary>
    /// Reads NaN until a value is set, so an unset value is never read as zero.
    /// </summary>
    public double Value { get => _value ?? double.NaN; set => _value = value; }
} 
