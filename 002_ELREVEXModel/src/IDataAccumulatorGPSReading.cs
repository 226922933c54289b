/*
 * Contract for an indexed collection of GPS readings, with first, last and penultimate access and
 * appending that returns a list. It also answers time and position queries: the fish location and
 * recent position at a time, the index at a time, the bounds and path distance over a date range,
 * and the closest plot point to a location.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Model
{
    // A collection of GPSReadingVO items
    public interface IDataAccumulatorGPSReading
    {
        // functions/properties inherited from List<T>
        GPSReadingVO this[int index] { get; set; }

        // public functions
        GPSReadingVO LastReading { get; }
        GPSReadingVO FirstReading { get; }
        List<GPSReadingVO> AddReading(GPSReadingVO gpsReading);
        GeoPoint GetFishLocation(System.DateTime theTime);
        GeoPoint CalculateRecentFishPosition(System.DateTime theTime);
        int Count { get; }
        List<GPSReadingVO> Readings { get; set; }
        GPSReadingVO PenultimateReading { get; }
        int FindIndexAtTime(System.DateTime theTime);
        GeoBounds GetGeoBounds(DateRange range);
        double GetPathDistance(DateRange selectionRange);
        GeoPlotPoint FindClosest(GeoPoint gp);
    }
}
