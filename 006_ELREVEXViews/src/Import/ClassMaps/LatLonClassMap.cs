/*
 * Defines CsvHelper maps for latitude/longitude readings and for NMEA hemisphere columns, with
 * view models that pair each map with a hand-built property list under the Position filter.
 * Latitude and Longitude default to NaN and the hemispheres are optional, so Validate accepts all
 * four when no column is mapped. Each view model assigns _classMap directly, so the base change
 * handler never rebuilds its list.
 */
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Import.ClassMaps
{
  public class LatLonClassMap : DefaultClassMap<GPSReadingVO>
  {
    public LatLonClassMap()
    {
      Map(x => x.Latitude).Default(double.NaN);
      Map(x => x.Longitude).Default(double.NaN);
    }
  }

  public class LatLonNmeaClassMap : DefaultClassMap<GPSReadingVO_NMEA>
  {
    public LatLonNmeaClassMap()
    {
      // Hemispheres are optional
      Map(x => x.LonHemisphere).Optional();
      // Optional lets a file without hemisphere headers still load, and Validate skips optional
      // members entirely.
      Map(x => x.LatHemisphere).Optional();
    }
  }

  internal class LatLonClassMapViewModel : ClassMapViewModel
  {
    public LatLonClassMapViewModel()
    {
      _classMap = new LatLonClassMap();

      PropViewModelCollection = new Collections.DistinctPropertyViewModelCollection()
      {
        new PropInfoVM(typeof(GPSReadingVO).GetProperty("Latitude")!) { Filter = new Filters.FilterVM("Position", true), },
        new PropInfoVM(typeof(GPSReadingVO).GetProperty("Longitude")!) { Filter = new Filters.FilterVM("Position", true), }
      };
    }
  }

  internal class LatLonNmeaClassMapViewModel : ClassMapViewModel
  {
    public LatLonNmeaClassMapViewModel()
    {
      _classMap = new LatLonNmeaClassMap();

      PropViewModelCollection = new Collections.DistinctPropertyViewModelCollection()
      {
        new PropInfoVM(typeof(GPSReadingVO_NMEA).GetProperty("LatHemisphere")!)
        {
          // Each hemisphere entry offers only the sign format for its own axis.
          HelpId = Infrastructure.Help.HelpId.ImportHemisphereFormat,
          Filter = new Filters.FilterVM("Position", true),
          FormatOptions = new System.Collections.ObjectModel.ObservableCollection<FormatVM>()
          {
            new Formats.LatToSignFormatVM(),
          },
        },
        new PropInfoVM(typeof(GPSReadingVO_NMEA).GetProperty("LonHemisphere")!)
        {
          HelpId = Infrastructure.Help.HelpId.ImportHemisphereFormat,
          Filter = new Filters.FilterVM("Position", true),
          FormatOptions = new System.Collections.ObjectModel.ObservableCollection<FormatVM>()
          {
            new Formats.LonToSignFormatVM(),
          },
        },
      };
    }
  }
}
