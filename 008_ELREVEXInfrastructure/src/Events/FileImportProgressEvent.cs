/*
 * Progress payload and Prism event for file imports. FileImportProgressEventArgs extends
 * ProgressEventArgs with a file name, an imported-line count, a header and file-type strings.
 * String constants name the kinds of import file, and FileTypes lists the recognised subset.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Infrastructure.Events
{
    public class FileImportProgressEventArgs : ProgressEventArgs
	{
        public const string BaseStationFile = "Base Station";
        public const string BoreGradFile = "BoreGrad";
        public const string GpsNmeaReadingFile = "GPS NMEA";
        public const string MagReadingFile = "Mag Reading";
        public const string TargetFile = "Target";
        public const string GuideLineFile = "Guide Line";
        public const string GuideGridFile = "Guide Grid";
        public const string MarkerFile = "Marker";
        public const string SurveyLineFile = "Survey Line Marker";

        /// <summary>
        /// IsKnownFileType checks membership in this list by exact, case-sensitive string match, so
        /// only names placed here count as known.
        /// </summary>
        public static List<string> FileTypes = new List<string>() 
        { BaseStationFile, BoreGradFile, MagReadingFile, TargetFile, GuideLineFile, GuideGridFile, MarkerFile, SurveyLineFile };

        public static bool IsKnownFileType(string fileType) { return FileTypes.Contains(fileType); }

        public string FileName { get; set; }
        public int ImportedLines { get; set; }
        public string FileType { get; set; }
        public string Header { get; set; }
        public string FileTypeText { get; set; }
        public FileImportProgressEventArgs() { }
        /// <summary>
        /// Chains to ProgressEventArgs(double), which also resets Cancelled and Completed to false.
        /// </summary>
        public FileImportProgressEventArgs(string fileType, double percent = 0) : base(percent)
        {
            FileType = fileType;
            ImportedLines = 0;
        }
        /// <summary>
        /// Does not chain to a percent constructor, so Completed keeps its default of false even at
        /// 100 percent.
        /// </summary>
        public FileImportProgressEventArgs(string fileType, double percent, bool cancelled)
        {
            FileType = fileType;
            ImportedLines = 0;
            this.Percent = percent;
            this.Cancelled = cancelled;
        }
    }

    public class FileImportProgressEvent : PubSubEvent<FileImportProgressEventArgs>
	{
	}

}
