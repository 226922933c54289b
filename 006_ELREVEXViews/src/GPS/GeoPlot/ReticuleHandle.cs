/*
 * Eleven values with None first, so default(ReticuleHandle) is None.
 */
namespace ELREVEX.Views.GPS.GeoPlot;

public enum ReticuleHandle
{
    None,
    Left,
    Right,
    Top,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Rotate,
    Pivot,
}
