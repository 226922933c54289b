/*
 * Checks the band lines of the palette file PaletteFactory writes when limits are set, once from a
 * grid's values and once from xyz files. The factory is built through its non-public constructor,
 * and its private writer methods are called by reflection. Renaming either one breaks these tests
 * at run time rather than at compile time. A failure inside a writer reaches the test wrapped in a
 * TargetInvocationException.
 */
using System.Globalization;
using System.Reflection;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace ELREVEX.Tests.Model;

/// <summary>
/// The palette file PaletteFactory writes from the images' values (band lines "start colour end
/// colour").
/// </summary>
public class AnalysisFaultTests
{
    /// <summary>An image set that holds no images, so only the current grid's values count.</summary>
    private class NoImages : IMultiGeoImageModel
    {
        /// <summary>
        /// Only ImageModels and ImageType work here; any other member the factory touches throws
        /// and fails the test.
        /// </summary>
        public List<IGeoImageModel> ImageModels { get; set; } = new();
        public Palette CommonPalette => throw new NotSupportedException();
        public GeoImageType ImageType { get; set; }
        public IMultiGeoImageModel Load(bool includeSourceData = false) => throw new NotSupportedException();
        public IMultiGeoImageModel Load(GeoImageType imageType, bool includeSourceData = false) => throw new NotSupportedException();
        public void Delete(int imageId) => throw new NotSupportedException();
        public void Add(IGeoImageModel img) => throw new NotSupportedException();
        public void Save(IGeoImageModel img) => throw new NotSupportedException();
        public void NotifyChanged(DataAction action, IGeoImageModel gim = null) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public void Save() => throw new NotSupportedException();
        public void DeleteAll() => throw new NotSupportedException();
        public bool ImportImage(ImportImageArgs args) => throw new NotSupportedException();
        public Palette CreatePalette() => throw new NotSupportedException();
        public void DeletePalette() => throw new NotSupportedException();
        public void RerenderAll(bool renderWithCommonArgs) => throw new NotSupportedException();
        public Palette GetBestPalette() => throw new NotSupportedException();
        public void LoadCachedData() => throw new NotSupportedException();
        public void DeleteRemovedImages() => throw new NotSupportedException();
        public void RestoreRemovedImages() => throw new NotSupportedException();
        public void RemoveImage(IGeoImageModel geoImageModel) => throw new NotSupportedException();
        public IMultiGeoImageModel Refresh(bool withNotification = true) => throw new NotSupportedException();
    }

    /// <summary>With limits set, the equal-count bands cover only the values inside them.</summary>
    [Fact]
    public void PaletteFromImages_Constrained_BandsStartAtTheLowerLimit()
    {
        // The values run 0 to 99 in a single row; the limits 50 and 89 keep 40 of them, and 39
        // bands are expected over that span.
        var values = Enumerable.Range(0, 100).Select(i => (double)i).ToArray();
        var grid = new GeoMatrix { Matrix = Matrix<double>.Build.Dense(1, values.Length, values) };
        // nonPublic: true lets Activator use a constructor that isn't public.
        var factory = (PaletteFactory)Activator.CreateInstance(typeof(PaletteFactory), nonPublic: true);
        factory.IsConstrained = true;
        factory.MinZ = 50;
        factory.MaxZ = 89;
        var path = Path.GetTempFileName();
        try
        {
            typeof(PaletteFactory).GetMethod("CreateCptFromGeoImages", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(factory, new object[] { new NoImages(), grid, path, false });

            // Lines are read only while they start with a digit, which stops at the first line
            // that isn't a band. Fields 0 and 2 are the start and end values, parsed with the
            // invariant culture in which they are written.
            var bands = File.ReadAllLines(path).TakeWhile(line => char.IsDigit(line[0]))
                .Select(line => line.Split('\t')).Select(p => (Start: double.Parse(p[0], CultureInfo.InvariantCulture), End: double.Parse(p[2], CultureInfo.InvariantCulture)))
                .ToList();

            Assert.Equal(39, bands.Count);
            Assert.Equal(50, bands[0].Start);
            // Every band must lie inside the limits at both ends, not just start there.
            Assert.All(bands, b => Assert.InRange(b.Start, 50, 89));
            Assert.All(bands, b => Assert.InRange(b.End, 50, 89));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>With no xyz value inside the limits, the palette falls back to even steps from zero.</summary>
    [Fact]
    public void PaletteFromXyzFiles_NoValueInsideTheLimits_EvenStepsFromZero()
    {
        // These three temp files are the xyz input, the file given as CurrentFilePath, and the
        // palette output.
        var (xyz, current, path) = (Path.GetTempFileName(), Path.GetTempFileName(), Path.GetTempFileName());
        // Comma-separated x,y,z rows whose z values, 5 and 7, are both below the lower limit of
        // 50.
        File.WriteAllText(xyz, "20,10,5\n21,11,7\n");
        var factory = (PaletteFactory)Activator.CreateInstance(typeof(PaletteFactory), nonPublic: true);
        factory.IsConstrained = true;
        factory.MinZ = 50;
        factory.MaxZ = 89;
        factory.CurrentFilePath = current;
        try
        {
            typeof(PaletteFactory).GetMethod("CreateCptFromXyzFiles", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(factory, new object[] { new List<string> { xyz }, path, false });

            var bands = File.ReadAllLines(path).TakeWhile(line => char.IsDigit(line[0])).ToList();
            Assert.Equal(39, bands.Count);
            // With no value inside 50-89, the same 39 bands are expected, but starting at 0 rather
            // than at the lower limit.
            Assert.StartsWith("0\t", bands[0]);
        }
        finally
        {
            File.Delete(xyz);
            File.Delete(current);
            File.Delete(path);
        }
    }
}
