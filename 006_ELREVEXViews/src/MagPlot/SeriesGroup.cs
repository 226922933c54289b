/*
 * Three series groups: magnetic field, position and gradient.
 */
namespace ELREVEX.Views.MagPlot;

public enum SeriesGroup
{
	MagneticField,
	Position,
	Gradient,
}
