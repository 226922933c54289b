/*
 * Checks that hiding a time range on the mag reading accumulator flags only the readings inside it
 * when the range ends between two readings.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Xunit;

namespace ELREVEX.Tests.Model;

public class CacheAndAccumulatorTests
{
    [Fact]
    public void HideRange_EndBetweenTwoReadings_KeepsTheReadingAfterTheEnd()
    {
        MagReadingVO.Structure ??= MagStructure.GetDefault();
        var start = new DateTime(2024, 1, 1);
        var accumulator = new DataAccumulatorMagReading(new Timeline());
        accumulator.Add(Enumerable.Range(0, 4).Select(i => new MagReadingVO(false) { ReadingTime = start.AddSeconds(i) }).ToList());

        // The readings at 1 s and 2 s fall in 1..2.5 s; the one at 3 s lies after.
        accumulator.HideRange(start.AddSeconds(1), start.AddSeconds(2.5));

        Assert.Equal(new[] { false, true, true, false }, accumulator.Readings.Select(r => r.Deleted.HasValue));
    }
}
