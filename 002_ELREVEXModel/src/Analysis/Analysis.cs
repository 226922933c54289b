/*
 * Computes per-series results over a chosen time range of magnetometer readings and combines them
 * with GPS position and path length. CalculateByDate is the entry point: it asks the GPS for a
 * location and a path length, then calls CalculateSeries. CalculateSeries walks each reading that
 * the mag structure accepts for the range and feeds its corrected value to every series result.
 * MagReadings is taken from the mag at construction.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Analysis;

public class Analysis : IAnalysis
{
    protected IMag Mag;
    protected IBaseStation BaseStation;

    public Analysis( IMag mag, IBaseStation baseStation, IGPS gps, ISeriesController seriesController )
    {
        Gps = gps;
        SeriesController = seriesController;
        BaseStation = baseStation;
        Mag = mag;
        MagReadings = mag.MagReadings;
    }

    public IDataAccumulatorMagReading MagReadings { get; set; }
    public IGPS Gps { get; set; }
    public ISeriesController SeriesController { get; }

    /// <summary>
    /// Returns the corrected values of one series for the readings accepted in the range, in the
    /// accumulator's order, or an empty list if none pass.
    /// </summary>
    public List<double> CalculateSingleSeries( AnalysisSeries series, DateRange selectedRange )
    {
        var calcSeriesResult = new AnalysisSeriesResult( new AnalysisSeries( series,
            BaseStation.IsBaseStationDataApplied ));
        var retval = new List<double>();

        foreach ( var mv in MagReadings.Readings.Where( mr => Mag.Structure.IsGoodReading( selectedRange, mr ) ) )
        {
            var reading = series.GetCorrectedReadingValue( mv );
            retval.Add( reading );
        }

        return retval;
    }

    public List<AnalysisSeriesResult> CalculateSeries( DateRange selectedRange )
    {
        // Builds one result per series except the base-station average, each wrapping a copy of
        // the series built with the current base-station-applied flag.
        var calcSeriesResults = SeriesController.SeriesList.Where( s =>
                s.UniqueName != AnalysisSeriesName.BaseStationAvg )
            .Select( s => new AnalysisSeriesResult( new AnalysisSeries( s,
                BaseStation.IsBaseStationDataApplied ) ) )
            .ToList();

        // Every accepted reading is added to every series result, so all results share one time
        // order.
        foreach ( var mv in MagReadings.Readings.Where( mr => Mag.Structure.IsGoodReading( selectedRange, mr ) ) )
        foreach ( var calcSeriesResult in calcSeriesResults )
        {
            
            var reading = calcSeriesResult.Series.GetCorrectedReadingValue( mv );
            calcSeriesResult.AddValue( mv.ReadingTime,reading );
        }

        // Only results that received samples get a separation, measured as GPS path length over
        // the result's DateRange.
        foreach ( var calcSeriesResult in calcSeriesResults.Where( calcSeriesResult =>
                      calcSeriesResult.SampleCount != 0 ) )
            calcSeriesResult.MaxMinSeparation = Gps.GetPathLength( calcSeriesResult.DateRange );

        return calcSeriesResults;
    }

    public AnalysisResult CalculateByDate( DateRange selectionRange )
    {
        // Duration is End minus Start, so 10:00 to 10:15 gives 15 minutes. The location is taken
        // at the range's center time.
        return new AnalysisResult
               {
                   Location = Gps.GPSReadings.GetFishLocation( selectionRange.Center ),
                   PathLength = Gps.GetPathLength( selectionRange ),
                   Duration = selectionRange.End.Subtract( selectionRange.Start ),
                   SeriesResultList = CalculateSeries( selectionRange )
               };
    }

    private double Max( double max, double x )
    {
        if ( double.IsNaN( max ) ) return x;
        if ( double.IsNaN( x ) ) return max;
        return x < max ? max : x;
    }

    private double Min( double min, double x )
    {
        if ( double.IsNaN( min ) ) return x;
        if ( double.IsNaN( x ) ) return min;
        return x > min ? min : x;
    }
}
