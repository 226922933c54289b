/*
 * Optional date and time values for an imported line. Either one may be null.
 */
using System;

namespace ELREVEX.Infrastructure.VO;

public class ImportLineVO
{
    public DateOnly? Date { get; set; }
    public TimeOnly? Time { get; set; }
}
