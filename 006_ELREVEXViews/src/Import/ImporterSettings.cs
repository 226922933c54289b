/*
 * Holds one named importer configuration: column presets, signal and field limits, time and
 * layback offsets, and CSV reading options such as the delimiter, the time zone and the header
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using ELREVEX.Views.Import.Columns;
using ELREVEX.Views.Import.Filters;

namespace ELREVEX.Views.Import;

public class ImporterSettings
{
	//for use with Settings xml serialization
	public ImporterSettings() { }

	public string Name { get; set; } 
	public List<ImportColumnPreset> Columns { get; set; } = new();
	public double MinSignal { get; set; }
	public TimeSpan TimeOffset { get; set; } 
	public double LaybackDistance { get; set; }
	public double LaybackOffset { get; set; }
	public double MinField { get; set; } = 40000;
	public double MaxField { get; set; } = 60000;

	/// <summary>
	/// Both row numbers are left out of JSON, so after a JSON round trip they return to their
	/// defaults of 1 and 2.
	/// </summary>
	[JsonIgnore]
	public int HeaderStartRow { get; set; } = 1;
	[JsonIgnore]
	public int DataStartRow { get; set; } = 2;
	public string SelectedDelimiter { get; set; } = ";";
	public string SelectedTimeZoneInfoString { get; set; }
	public bool HasHeader { get; set; }
}
