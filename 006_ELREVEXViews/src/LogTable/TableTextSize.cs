/*
 * Two text sizes; Large is the default value, zero.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.LogTable;

public enum TableTextSize
{
    Large,
    Small,
}
