/*
 * Delegate signatures for analysis series: one reads a single number from a mag reading, and two
 * fold readings into a running aggregate.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Analysis;

public delegate double GetMagReadingValueDelegate(MagReadingVO magReading);

public delegate double MagReadingFieldAggregatorDelegate(AnalysisSeries series, MagReadingVO magReading, double currentAggregate);

public delegate double SeriesAggregatorDelegate(List<MagReadingVO> magReadings, int currentIndex, double currentAggregate);
