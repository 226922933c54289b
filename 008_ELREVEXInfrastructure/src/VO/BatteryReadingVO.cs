/*
 * Battery reading that holds the remaining time and the charge level, with no logic.
 */
using System;

namespace ELREVEX.Infrastructure.VO;

public class BatteryReadingVO : ReadingVO
{
    public TimeSpan TimeRemaining { get; set; }
    public double BatteryLevel { get; set; }
}
