/*
 * Internal filter contract in which IsIn gives a yes or no answer for a single mag reading.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Survey.Filters;

internal interface IMagReadingFilter
{
    bool IsIn(MagReadingVO mr);
}
