/*
 * Setup pages that navigation can jump to, listed in declaration order.
 */
namespace ELREVEX.Views.Setup;

public enum SetupAnchor
{
    Survey,
    GPS,
    Mag,
    VectorMag,
    Review,
}
