using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using Xunit;

namespace ELREVEX.Tests.Model;

/// <summary>
/// The smoothing a derived series goes through (SeriesController: despike by median, then
/// Savitzky-Golay or moving average). Adding the series itself stores it in SQL Server.
/// </summary>
public class DerivedSeriesTests
{
    /// <summary>A noisy field with one spike comes out close to the underlying curve.</summary>
    [Fact]
    public void DespikedAndSavitzkyGolaySmoothed_FollowsTheUnderlyingField()
    {
        var clean = Enumerable.Range(0, 60).Select(i => 50000 + 0.5 * i + 0.01 * i * i).ToArray();
        var noisy = clean.Select((v, i) => v + (i % 2 == 0 ? 0.3 : -0.3)).ToArray();
        noisy[30] += 400; // spike

        var despiked = noisy.Select((_, i) => SeriesController.MedianFilter(noisy, i, 5, 50, true)).ToArray();
        var smoothed = new SavitzkyGolayFilter2(11, 2).Process(despiked);

        for (var i = 10; i < 50; i++)
            Assert.Equal(clean[i], smoothed[i], 0.35);
    }

    [Fact]
    public void SavitzkyGolay_KeepsAPolynomialOfItsOrderExactly_EndsIncluded()
    {
        var samples = Enumerable.Range(0, 25).Select(i => 3 - 2.0 * i + 0.25 * i * i).ToArray();

        var smoothed = new SavitzkyGolayFilter2(7, 2).Process(samples);

        for (var i = 0; i < samples.Length; i++)
            Assert.Equal(samples[i], smoothed[i], 6);
    }

    /// <summary>A series shorter than the window has nothing to fit and comes back as it was.</summary>
    [Fact]
    public void SavitzkyGolay_SeriesShorterThanTheWindow_IsLeftAsItIs()
    {
        var samples = new[] { 1.0, 5, 2, 4 };

        Assert.Equal(samples, new SavitzkyGolayFilter2(7, 2).Process(samples));
    }

    [Fact]
    public void MovingAverage_UsesOnlyTheSamplesInsideTheSeriesAtItsEnds()
    {
        var smoothed = new MovingAverageFilter(5).Process(new[] { 1.0, 2, 3, 4, 5, 6 });

        Assert.Equal(new[] { 2.0, 2.5, 3, 4, 4.5, 5 }, smoothed);
    }

    [Theory]
    [InlineData(true, 3.0)]           // a spike is replaced by the window's median
    [InlineData(false, double.NaN)]   // or dropped
    public void MedianFilter_SpikeBeyondThreshold(bool interpolate, double expected)
    {
        var samples = new[] { 1.0, 2, 100, 3, 4 };

        Assert.Equal(expected, SeriesController.MedianFilter(samples, 2, 3, 10, interpolate));
        Assert.Equal(2.0, SeriesController.MedianFilter(samples, 1, 3, 10, interpolate));
    }
}
