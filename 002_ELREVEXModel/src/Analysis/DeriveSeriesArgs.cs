using System.Collections.Generic;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Model.Analysis;

/// <summary>
/// Settings for deriving a new series from one or more existing series.
/// </summary>
public class DeriveSeriesArgs
{
	public AnalysisSeries Series { get; set; }

	public AnalysisSeries OriginalSeries { get; set; }

	public string Operator { get; set; }

	public string Name { get; set; }

	public Offset3D Offset { get; set; }

	public List<AnalysisSeries> Operands { get; set; }

	public double Multiplier { get; set; } = 1;

	public double Addend { get; set; }

	/// <summary>
	/// Window length in samples for the smoothing step.
	/// </summary>
	public int Window { get; set; } = 11;

	public int Order { get; set; } = 2;

	public bool WantDespike { get; set; }

	public int DespikeWindow { get; set; } = 3;

	public double DespikeThreshold { get; set; } = 50;

	public bool WantSmoothing { get; set; }

	public string SmoothingMethod { get; set; } = "None";

	/// <summary>
	///     Indicates if the despike algorithm is to interpolate the samples
	///     above the despike threshold using samples below the despike threshold.
	/// </summary>
	public bool WantSpikeSamplesInterpolated { get; set; }

	/// <summary>
	/// A single operand is a plain transform, not a combination.
	/// </summary>
	public bool IsCombination => Operands != null && Operands?.Count > 1;
}
