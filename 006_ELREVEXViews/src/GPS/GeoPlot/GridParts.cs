/*
 * Two-value enumeration; Line has underlying value 0 and Label has 1.
 */
namespace ELREVEX.Views.GPS.GeoPlot;

public enum GridParts
{
	Line,
	Label,
}
