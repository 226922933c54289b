/*
 * Settings a Palette is built from; the defaults match Palette's own except ColorCount, which
 * starts at 40 here but at 0 in Palette.
 */
namespace ELREVEX.Model.Analysis;

public class PaletteDefinition
{
	public const int DefaultColorCount = 40;
	public bool IsConstrained { get; set; }
	public double IlluminationIntensity { get; set; }
	public bool IsDiscrete { get; set; } = true;
	public double IlluminationAngle { get; set; } = 315;
	public bool IsLinear { get; set; }
	public int ColorCount { get; set; } = DefaultColorCount;
	public double UpperLimit { get; set; } = double.MaxValue;
	public double LowerLimit { get; set; } = double.MinValue;
}
