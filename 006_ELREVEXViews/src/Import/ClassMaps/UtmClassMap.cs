namespace ELREVEX.Views.Import.ClassMaps;

using CsvHelper.Configuration;
using Infrastructure.VO;

/// <summary>
/// This class provides the ability to map the UTM Gps fields present in the csv file to fields in a VO map.
/// </summary>
public class UtmClassMap : DefaultClassMap<GPSReadingVO_UTM>
{
    public UtmClassMap()
    {
        // All three UTM members use CsvHelper automatic mapping.
        Map(x => x.Northing, true);
        Map(x => x.Easting, true);
        Map(x => x.Zone, true);
    }
}
