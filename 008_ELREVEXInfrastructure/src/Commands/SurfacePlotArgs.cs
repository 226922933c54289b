/*
 * Holds surface plot settings as an XML-serializable object that extends HeadingBiasOptions and
 * can be stored per file-name stem and image type. CreateFromFile reads a stored file back only
 * when its Version equals StorageFileVersion, keeps defaults otherwise, and then reconciles the
 * line selection through UpdateLines. Copy and Clone duplicate an instance by an XML round trip
 * through ToXmlString and FromXml, so members marked XmlIgnore are lost, except the Series
 * reference, which Copy re-attaches. MergeRenderOptions folds illumination and scale-limit
 * settings from a second instance into this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;
using static System.Math;

namespace ELREVEX.Infrastructure.Commands
{
    [Serializable]
    public class SurfacePlotArgs : HeadingBiasOptions
    {
        /// <summary>
        /// CreateFromFile accepts a stored file only when its Version equals this, so raising it
        /// makes every existing file load as defaults. A file with no Version element keeps the
        /// constructor default and passes.
        /// </summary>
        public const int StorageFileVersion = 12;

        public int[] GradientSlotIds { get; set; } = Array.Empty<int>();
        public int Version { get; set; } = StorageFileVersion;

        public string Type { get; set; } = nameof(SurfacePlotArgs);
        public int ImageId { get; set; } = -1;
        public string ImageName { get; set; } = String.Empty;
        public double LineSpacing { get; set; } = 10.0;
        public bool AddSearchRadiusToPlotRegion { get; set; } = true;
        public double Tension { get; set; } = 0.25;
        public GeoImageType ImageType { get; set; } = GeoImageTypes.Unknown;
        public double GridInterval { get; set; } = 2.0;
        public double ImageScale { get; set; } = 1.0;
        public double SearchRadius { get; set; } = 20.0;
        public double IlluminationAngle { get; set; } = 315.0;
        public double IlluminationIntensity { get; set; } = 0.6;
        public ReadingFilter ReadingFilter { get; set; } = ReadingFilter.LinesOnly;
        public int SeriesId { get; set; } = -1;
        public bool IsPaletteLinear { get; set; } = true;

        /// <summary>
        /// The IProgress is intentionally ignored when serializing
        /// </summary>
        [XmlIgnore]
        public IProgress<ProgressEventArgs> Progress { get; set; }

        /// <summary>
        /// CancellationTokenSource is used to terminate long running tasks.
        /// It is ignored while serializing.
        /// </summary>
        [XmlIgnore]
        public CancellationTokenSource Canceller { get; set; }

        public bool IsAnalyticSignalCalculated { get; set; }
        public bool IsReplacement { get; set; }
        public bool IsMagLineLevellingWanted { get; set; }
        public bool CanLevelMags { get; set; }
        public GeoBounds SelectedRegion { get; set; }
        public GeoBounds GeoRegion { get; set; }
        public List<SurveyLineVO> SurveyLines { get; set; }
        public List<SurveyLineVO> SelectedLines { get; set; }
        public double Layback { get; set; }
        public double LaybackOffset { get; set; }

        public void UpdateLines(List<SurveyLineVO> currentLines)
        {
            SurveyLines = currentLines;
            SelectedLines = currentLines.Where(currentLine => SelectedLines.Any(selectedLine => selectedLine.Id == currentLine.Id)).ToList();
        }

        public bool IsScaleConstrained { get; set; }
        public double UpperLimit { get; set; }
        public double LowerLimit { get; set; }
        public bool IsIlluminated { get; set; }

        /// <summary>
        /// It is getter-only, so XmlSerializer does not store it, and it is always derived from
        /// ImageType.
        /// </summary>
        public bool IsAnalyticSignalPlot => ImageType.Equals(GeoImageTypes.AnalyticSignal);

        [XmlIgnore] public object Series { get; set; }
        /// <summary>
        /// SeriesIdList is serialized, but Copy replaces the deserialized list with the source's
        /// reference, so the copy and the source share one list.
        /// </summary>
        public List<int> SeriesIdList { get; set; }

        /// <summary>
        /// XmlSerializer also runs this constructor before filling in stored values, so a stored
        /// file that does not set IsBaseStationCorrectionWanted leaves it true.
        /// </summary>
        public SurfacePlotArgs()
        {
            IsBaseStationCorrectionWanted = true;
        }

        /// <summary>
        /// Serializes spa and parses it back, giving fresh values for the stored members. Progress
        /// and Canceller come back null, while Series and SeriesIdList are the same objects as in
        /// spa.
        /// </summary>
        public static SurfacePlotArgs Copy(SurfacePlotArgs spa)
        {
            var args = FromXml(spa.ToXmlString());
            args.Series = spa.Series;
            args.SeriesIdList = spa.SeriesIdList;
            return args;
        }

        public SurfacePlotArgs Clone()
        {
            return Copy(this);
        }

        public string ToXmlString()
        {
            using (var writer = new StringWriter())
            {
                var serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
                writer.Flush();
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns null for null, empty or whitespace input. XML that does not deserialize raises
        /// the serializer's exception to the caller.
        /// </summary>
        public static SurfacePlotArgs FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            XmlSerializer serializer = new XmlSerializer(typeof(SurfacePlotArgs));
            using (StringReader reader = new StringReader(xml))
            {
                return (SurfacePlotArgs)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// The path comes from the stem and this instance's ImageType name, which is the same path
        /// CreateFromFile reads for that stem and type.
        /// </summary>
        public void Save(string fileNameStem, GeoImageType imageType)
        {
            imageType = ImageType;
            var filePath = GetSettingsFilePath(fileNameStem, imageType.Name);
            SaveToFile(filePath);
        }

        public void SaveToFile(string filePath)
        {
            try
            {
                // FileMode.OpenOrCreate does not truncate, so deleting first stops a shorter new
                // XML from leaving bytes of the old file after its end.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                using (FileStream fileStream = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    var serializer = new XmlSerializer(GetType());
                    serializer.Serialize(fileStream, this);
                    fileStream.Flush();
                }
            }
            catch (Exception)
            {
                // Any failure in deleting, opening or writing the file is reported to the user
                // here instead of being thrown.
                User.Tell($"Could not save surface plot options to {filePath}", MessageTypes.Error, isOnlyCounted: true);
            }
        }

        /// <summary>
        /// Mutates and returns this, and a null args returns this unchanged. When this is
        /// illuminated, it stays illuminated and takes the larger intensity and angle, so 315
        /// against 45 keeps 315; otherwise all three values come from args. Scale limits likewise
        /// widen when constrained, so 0..100 merged with 10..150 gives 0..150; otherwise they are
        /// copied from args.
        /// </summary>
        public SurfacePlotArgs MergeRenderOptions(SurfacePlotArgs args)
        {
            if (args == null)
                return this;
            if (IsIlluminated)
            {
                IsIlluminated = args.IsIlluminated || IsIlluminated;
                IlluminationIntensity = Max(IlluminationIntensity, args.IlluminationIntensity);
                IlluminationAngle = Max(IlluminationAngle, args.IlluminationAngle);
            }
            else
            {
                IsIlluminated = args.IsIlluminated;
                IlluminationIntensity = args.IlluminationIntensity;
                IlluminationAngle = args.IlluminationAngle;
            }

            if (IsScaleConstrained)
            {
                IsScaleConstrained = args.IsScaleConstrained || IsScaleConstrained;
                UpperLimit = Max(UpperLimit, args.UpperLimit);
                LowerLimit = Min(LowerLimit, args.LowerLimit);
            }
            else
            {
                IsScaleConstrained = args.IsScaleConstrained;
                UpperLimit = args.UpperLimit;
                LowerLimit = args.LowerLimit;
            }
            return this;
        }

        public static SurfacePlotArgs CreateFromFile(string fileNameStem, GeoImageType surfacePlotImageType, List<SurveyLineVO> currentLines)
        {
            var filepath = GetSettingsFilePath(fileNameStem, surfacePlotImageType.Name);
            // These defaults, with the requested ImageType, are the result whenever the file is
            // missing, unreadable or of another version.
            var result = new SurfacePlotArgs { ImageType = surfacePlotImageType };
            try
            {
                if (File.Exists(filepath))
                {
                    using (var surfacePlotArgsXmlFile = new FileStream(filepath, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof(SurfacePlotArgs));
                        var current = (SurfacePlotArgs)serializer.Deserialize(surfacePlotArgsXmlFile);
                        // A null deserialization result fails this check through the
                        // null-conditional, leaving the defaults in place.
                        if (current?.Version == StorageFileVersion)
                        {
                            result = current;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Stored files may omit these lists and the defaults leave them null, but UpdateLines
            // below needs SelectedLines to be non-null.
            result.SurveyLines ??= new List<SurveyLineVO>();
            result.SelectedLines ??= new List<SurveyLineVO>();

            if (currentLines != null)
            {
                result.UpdateLines(currentLines);
            }

            return result;
        }

        /// <summary>
        /// For stem A and image name B the file name is A.B.xml, which AppPath resolves to a full
        /// path.
        /// </summary>
        private static string GetSettingsFilePath(string fileNameStem, string surfacePlotImageName) => AppPath.GetSurfacePlotSettingsFilepath(fileNameStem + "." + surfacePlotImageName + ".xml");
    }
}
