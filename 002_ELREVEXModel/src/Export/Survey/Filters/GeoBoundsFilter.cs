/*
 * Reading filter that carries geographic bounds; IsIn accepts every reading passed to it.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Survey.Filters;

internal class GeoBoundsFilter : IMagReadingFilter
{
    public GeoBounds Bounds { get; set; }


    public bool IsIn( MagReadingVO mr )
    {
        return true;
    }
}
