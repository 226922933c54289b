/*
 * Holds the three span lengths of a gradiometer. It has a parameterless constructor for JSON, and
 * Set copies the spans from another instance.
 */
namespace ELREVEX.Infrastructure.VO;

public class GradiometerDimensions
{

    public GradiometerDimensions() // required by JSON serialization
    {

    }
    public GradiometerDimensions(double h, double v, double l)
    {
        HorizontalSpan = h;
        VerticalSpan = v;
        LongitudinalSpan = l;
    }
    public double HorizontalSpan { get; set; }
    public double VerticalSpan { get; set; }
    public double LongitudinalSpan { get; set; }

    /// <summary>
    /// Copies the values, not the reference, so later changes to gg leave this instance unchanged.
    /// A null gg throws.
    /// </summary>
    public void Set(GradiometerDimensions gg)
    {
        HorizontalSpan = gg.HorizontalSpan;
        VerticalSpan = gg.VerticalSpan;
        LongitudinalSpan = gg.LongitudinalSpan;
    }
}
