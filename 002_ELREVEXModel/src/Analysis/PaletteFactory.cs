/*
 * Builds a colour palette file that splits a set of height (z) values into colour bands, one band
 * for each colour stop except the last. The values come either from image models plus a current
 * matrix, or from XYZ text files read line by line. They can be limited by geographic bounds and,
 * when IsConstrained is set, by MinZ and MaxZ. The sorted values are cut either into bands of
 * equal width, or into bands holding about equal numbers of values, and each band is written as a
 * "start, colour, end, colour" line followed by fixed B, F and N lines. GetRgb reuses the stop
 * count and z limits to colour a single value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.Model.Analysis
{
    public class PaletteFactory
    {
        /// <summary>
        /// The defaults span the whole double range, so nothing is excluded unless callers narrow
        /// these limits, and they only filter when IsConstrained is true.
        /// </summary>
        public double MaxZ { get; set; } = double.MaxValue;
        public double MinZ { get; set; } = double.MinValue;

        internal PaletteFactory()
        {
            // Builds 40 computed stops instead of the fixed 11-entry list used for a count of 0.
            InitColorStops(40);
        }

        private void InitColorStops(int stopCount = 0)
        {            
            if (stopCount == 0)
            {
                ColorStops = new List<string>(new string[] { "0/0/127", "0/0/229.4", "0/76.5/255", "0/178.5/255", "25.5/255/229.5", "127.5/255/127.5", "229.5/255/25.5", "255/178.5/0",
                "255/76.5/0", "229.4/0/0", "127/0/0" });
                return;
            }

            ColorStops = new List<string>(stopCount);
            double step = 1.0 / stopCount;

            for (int i = 0; i < stopCount; i++)
            {
                // The position grows from 0 up to 0.70 × 39/40 = 0.6825 for 40 stops, so only the
                // lower 70 percent of the ToRgb range is used.
                double val = 0.70 * (i * step);
                val.ToRgb(out var red, out var green, out var blue);
                ColorStops.Add($"{blue}/{green}/{red}");
            }
        }

        /// <summary>
        /// Each entry is an "a/b/c" colour string, and the number of entries sets the band count,
        /// which is Count − 1.
        /// </summary>
        protected List<string> ColorStops;
        public string CurrentFilePath { get; set; }
        public GeoBounds CurrentFileBounds { get; set; }
        public GeoBounds Bounds { get; set; }

        private List<double> GetZValuesFromXyzFiles(List<string> filePaths, GeoBounds bounds, bool isUtm = false)
        {
            List<double> zvalues = new List<double>();

            foreach (string file in filePaths)
            {
                AddZValuesFromXyzFile(ref zvalues, file, bounds, isUtm);
            }

            return zvalues;
        }

        /// <summary>
        /// Appends to zvalues every z value in one file that passes the filters. A line with fewer
        /// than three tab- or comma-separated fields, or with a field that fails to parse, is
        /// skipped without error.
        /// </summary>
        private void AddZValuesFromXyzFile(ref List<double> zvalues, string file, GeoBounds bounds = null,
            bool isUtm = false)
        {
            using (var streamIn = new StreamReader(file))
            {
                while (!streamIn.EndOfStream)
                {
                    try
                    {
                        string[] parts = streamIn.ReadLine()?.Split('\t', ',');

                        if (parts == null || parts.Length < 3)
                            continue;

                        try
                        {
                            // UTM points take the zone and hemisphere from bounds.NorthWest, so
                            // bounds must be non-null when isUtm is true, or every line ends in
                            // the catch. Otherwise the second field is passed first and the first
                            // field second.
                            GeoPoint point = isUtm
                                ? new GeoPoint(bounds.NorthWest.Zone, bounds.NorthWest.IsNorth, double.Parse(parts[0]),
                                    double.Parse(parts[1]))
                                : new GeoPoint(double.Parse(parts[1]), double.Parse(parts[0]));

                            double zValue = double.Parse(parts[2]);
                            if (zValue.IsNaN())
                                continue;

                            if (IsConstrained && (MinZ > zValue || zValue > MaxZ))
                            {
                                continue;
                            }

                            if (bounds == null || bounds.Contains(point))
                            {
                                zvalues.Add(zValue);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch
                    {
                    }
                }

                streamIn.Close();
            }
        }

        public bool IsConstrained { get; set; }

        /// <summary>
        /// Collects values from every image model's SourceData and from the current matrix. NaN
        /// values are not filtered out here.
        /// </summary>
        internal void CreateCptFromGeoImages(IMultiGeoImageModel mgim, GeoMatrix currentGeoMatrix,
            string paletteFileName, bool isLinearScale = false)
        {
            double minZ = 0.0;
            double linearStep = 100.0 / ColorStops.Count;
            int step = 10;
            int minIndex = 0;
            Logger.WriteLine("Get all field.xyz files...", LogCategory.TraceSurfacePlot);
            List<double> zValues = new List<double>();

            foreach (IGeoImageModel model in mgim.ImageModels)
            {
                zValues.AddRange(model.SourceData.AsEnumerable());
            }

            zValues.AddRange(currentGeoMatrix.AsEnumerable());

            Logger.WriteLine("Sorting xyz values...", LogCategory.TraceSurfacePlot);
            if (zValues.Count == 0)
            {
                // With no values, the bands start at 0 with a width of 100 / Count, for example
                // 2.5 for 40 stops.
                isLinearScale = true;
            }
            else
            {
                zValues.Sort();
                minZ = IsConstrained ? MinZ : zValues[0];
                // Example: minZ 0, maximum 78 and 40 stops give a band width of 78 / 39 = 2.
                linearStep = ((IsConstrained ? MaxZ : zValues.Last()) - minZ) / (ColorStops.Count -1);
                // When MaxZ or MinZ is absent, BinarySearch returns the complement of the
                // insertion point, and ~ turns that into the index of the first larger value. If
                // every value is below MaxZ, maxIndex becomes Count, and the end index is capped
                // later.
                int maxIndex = IsConstrained && !isLinearScale ? zValues.BinarySearch(MaxZ) : zValues.Count - 1;
                minIndex = IsConstrained && !isLinearScale ? zValues.BinarySearch(MinZ) : 0;
                if (maxIndex < 0)
                    maxIndex = ~maxIndex;
                if (minIndex < 0)
                    minIndex = ~minIndex;

                // Integer division sets how many sorted values each band spans. Example: 391
                // values and 40 stops give 390 / 39 = 10, so band i covers indices 10i to 10i +
                // 10.
                step = (maxIndex - minIndex) / (ColorStops.Count -1);
                Logger.WriteLine($"Writing out color palette in {ColorStops.Count} stops...", LogCategory.TraceSurfacePlot);
            }            

            using (FileStream eraseStream = new FileStream(paletteFileName, FileMode.Create))
            {
                // Writes Count − 1 lines, so the final colour stop is never used while
                // isContinuous stays false.
                for (int i = 0; i < ColorStops.Count - 1; i++)
                {
                    string line = isLinearScale
                        ? CalculateLinearColorStopEntry(minZ, i, linearStep)
                        : CalculateColorStopEntry(zValues, i, step, minIndex);
                    // The byte count is taken from line.Length, which matches only while each
                    // character becomes one ASCII byte.
                    eraseStream.Write(line.ToAsciiByteArray(), 0, line.Length);
                }

                // These lines follow the bands. In the CPT layout, B, F and N give the colours for
                // values below the range, above it and missing.
                string tail = "B\t0/0/133\r\nF\t255/128/255\r\nN\t127.5\r\n";
                eraseStream.Write(tail.ToAsciiByteArray(), 0, tail.Length);
            }
        }

        internal void CreateCptFromXyzFiles(List<string> filePaths, string paletteFileName, bool isLinearScale = false)
        {
            Logger.WriteLine("Get all field.xyz files...", LogCategory.TraceSurfacePlot);
            List<double> zValues = GetZValuesFromXyzFiles(filePaths, Bounds);

            // Reads the current file in UTM mode within CurrentFileBounds, while the other files
            // are read as geographic points within Bounds. CurrentFilePath must therefore be set.
            AddZValuesFromXyzFile(ref zValues, CurrentFilePath, CurrentFileBounds, true);

            Logger.WriteLine("Sorting xyz values...", LogCategory.TraceSurfacePlot);
            zValues.Sort();
            if (zValues.Count == 0)
                isLinearScale = true;
            // Constrained values were already filtered on read, so MaxZ and MinZ set the linear
            // range even when no value reaches them.
            double minZ = zValues.Count == 0 ? 0.0 : IsConstrained ? MinZ : zValues[0];
            double linearStep = zValues.Count == 0 ? 100.0 / ColorStops.Count : ((IsConstrained ? MaxZ : zValues.Last()) - minZ) / (ColorStops.Count - 1);
            int maxIndex = IsConstrained && !isLinearScale ? zValues.BinarySearch(MaxZ) : zValues.Count - 1;
            int minIndex = IsConstrained && !isLinearScale ? zValues.BinarySearch(MinZ) : 0;

            if (maxIndex < 0)
                maxIndex = ~maxIndex;
            if (minIndex < 0)
                minIndex = ~minIndex;

            // With no values maxIndex is −1, so step is 0, but the linear path then ignores it.
            int step = (maxIndex - minIndex) / (ColorStops.Count - 1);
            Logger.WriteLine($"Writing out color palette in {ColorStops.Count} stops...", LogCategory.TraceSurfacePlot);

            using (FileStream eraseStream = new FileStream(paletteFileName, FileMode.Create))
            {
                for (int i = 0; i < ColorStops.Count -1; i++)
                {
                    string line = isLinearScale
                        ? CalculateLinearColorStopEntry(minZ, i, linearStep)
                        : CalculateColorStopEntry(zValues, i, step, minIndex);
                   
                    eraseStream.Write(line.ToAsciiByteArray(), 0, line.Length);
                }

                string tail = "B\t0/0/133\r\nF\t255/128/255\r\nN\t127.5\r\n";
                eraseStream.Write(tail.ToAsciiByteArray(), 0, tail.Length);
            }
        }

        /// <summary>
        /// Example: minZ 10, i 3 and step 2 give the line "16, colour, 18, colour". Both callers
        /// here leave isContinuous false, so the two colours are equal.
        /// </summary>
        private string CalculateLinearColorStopEntry(double minZ, int i, double linearStep, bool isContinuous = false)
        {
            string color = ColorStops[i];
            string lastColor = isContinuous ? ColorStops[i + 1] : ColorStops[i];
            double linearRangeStart = minZ + (i * linearStep);
            double linearRangeEnd = minZ + ((i + 1) * linearStep);
            return $"{linearRangeStart}\t{color}\t{linearRangeEnd}\t{lastColor}\r\n";
        }

        /// <summary>
        /// Band limits are actual data values, so with long runs of equal z several bands can share
        /// the same start and end.
        /// </summary>
        private string CalculateColorStopEntry(List<double> zValues, int i, int step, int minIndex, bool isContinuous = false)
        {
            string color = ColorStops[i];
            string lastColor = isContinuous ? ColorStops[i + 1] : ColorStops[i];
            // Band indices start at minIndex, the first value inside the constrained range. An
            // out-of-range start becomes 0, and the end is capped at the last value.
            int startIndex = minIndex + i * step;
            int endIndex = startIndex + step;            

            if (startIndex < 0 || startIndex >= zValues.Count)
                startIndex = 0;
            if (endIndex >= zValues.Count)
                endIndex = zValues.Count - 1;
            return $"{zValues[startIndex]}\t{color}\t{zValues[endIndex]}\t{lastColor}\r\n";
        }

        /// <summary>
        /// Example: MinZ 0, MaxZ 100, 40 stops and h 37 give floor(14.8) / 40 = 0.35. With the
        /// default limits, MaxZ − MinZ overflows to infinity and every finite h maps to 0.
        /// </summary>
        public void GetRgb(double h, out byte r, out byte g, out byte b)
        {
            (Math.Floor((h - MinZ) / (MaxZ - MinZ) * ColorStops.Count) / ColorStops.Count).ToRgb(out r, out g, out b);
        }
    }
}
