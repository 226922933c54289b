/*
 * Declares the magnetometer readings held in an accumulator, and ways to hide or unhide them by
 * date range or by explicit reading lists, synchronously or as tasks.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;
public interface IMagReadingsModel
{
    IDataAccumulatorMagReading MagReadings { get; set; }
    void Load();

    void HideReadings(DateRange range);

    /// <summary>
    /// Unhides with progress reporting and cancellation, and runs the given callback on completion.
    /// </summary>
    bool UnhideReadingsAsync(
        IProgress<ProgressEventArgs> progress,
        CancellationToken cancellationToken,
        Action onCompletion);

    void UnhideReadings(DateRange dateRange);

    void UnhideLastHiddenReadings();

    Task UnhideReadingsAsync(DateRange dateRange);

    void HideReadings(IEnumerable<MagReadingVO> hiddenReadings);

    void UnhideReadings(IEnumerable<MagReadingVO> hiddenReadings);
}
