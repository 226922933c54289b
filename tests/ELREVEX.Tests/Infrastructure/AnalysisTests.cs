using ELREVEX.Infrastructure.Geodesy;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace ELREVEX.Tests.Infrastructure;

/// <summary>
/// The surface plot's grids: the statistics its illumination is normalised with.
/// </summary>
public class AnalysisTests
{
    [Fact]
    public void StatsLeaveCellsNoPointReachedOutOfTheSpread()
    {
        var grid = new GeoMatrix { Matrix = Matrix<double>.Build.DenseOfArray(new[,] { { 1.0, 3.0 }, { double.NegativeInfinity, 2.0 } }) };

        grid.CalculateStats();

        Assert.Equal(2.0, grid.SumOfDifferencesSquared, 6);
    }
}
