/*
 * Time scale units, ordered from seconds up to years.
 */
namespace ELREVEX.Views.TimeScale;

public enum DateTimeScales
{
    Second,
    Minute,
    Hour,
    Day,
    Month,
    Year,
}
