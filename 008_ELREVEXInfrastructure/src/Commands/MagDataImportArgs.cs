using CsvHelper.Configuration;
using ELREVEX.Infrastructure.Progress;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Import args that also carry cancellation and progress reporting for asynchronous runs.
    /// </summary>
    public class AsyncImportArgs : MagDataImportArgs
    {
        public CancellationToken CancellationToken { get; set; }
        public IProgress<ProgressReportArgs> Progress { get; set; }
    }
    /// <summary>
    /// Import settings. The field and signal limits, the time window and the status flags all
    /// filter readings during import.
    /// </summary>
    public class MagDataImportArgs
    {
        public string FileName { get; set; }
        public double MinField { get; set; }
        public double MaxField { get; set; }
        public double MinSignalStrength { get; set; }
        /// <summary>
        /// The offset is applied to reading times, and the time zone says how those times are read.
        /// </summary>
        public TimeSpan TimeOffset { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double LaybackDistance { get; set; }
        public double LaybackOffset { get; set; }
        public bool ReportAfterImport { get; set; } = true;
        public TimeZoneInfo TimeZoneInfo { get; set; }
        public bool ExpectHeader { get; set; }
        /// <summary>
        /// True if comma separated
        /// False if Tab separated
        /// Used only if the import type is custom
        /// </summary>
        public bool IsCommaSeparated { get; set; }
        public string FileType { get; set; }
        public MagStructure? MagStructure { get; set; }

        /// <summary>
        /// Starts as null!, so callers must set it before use.
        /// </summary>
        public List<string> HeaderNames { get; set; } = null!;

        /// <summary>
        /// Only used for CSV format, not Flat or Pedestrian. 
        /// If this is not provided a default config is used.
        /// </summary>
        public CsvConfiguration? CsvHelperConfig { get; set; }
        /// <summary>
        /// Used to map file columns to members of output objects.
        /// If the import output type is not CSV, this should not be set.
        /// If you leave this empty, the serializer will use it's default classMap based
        /// on column names.
        /// </summary>
        public List<ClassMap> ClassMaps { get; set; } = null!;
        public DateOnly? StartDate { get; set; }
        /// <summary>
        /// Header and data start rows are set independently, so each needs its own value.
        /// </summary>
        public int HeaderStartRow { get; set; }
        public int DataStartRow { get; set; }
        public int UtmZone { get; set; }
        // Status exclusions
        public bool ExcludeIfNotLocked { get; set; }
        public bool ExcludeGradientConditionFlag { get; set; }
        public bool ExcludePoorReadingFlag { get; set; }
        public bool ExcludeWeakSignalFlag { get; set; }
        public bool ExcludeMistunedFlag { get; set; }
    }
}
