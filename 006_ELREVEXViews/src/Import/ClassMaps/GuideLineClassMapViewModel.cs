/*
 * Builds the guide line import view models: one for the six plain fields of GuideLineVO and one
 * for the four hemisphere fields of GuideLineVO_NMEA, each paired with its own CsvHelper map. Both
 * constructors write the _classMap field directly, so OnClassMapChanged never runs and the base
 * AddPropsToCollection filters and converters are not applied. The property list is exactly what
 * each constructor assigns. ResetMemberMaps and Validate still work because they read _classMap.
 */
using ELREVEX.Views.Import.Collections;
using ELREVEX.Views.Import.Filters;
using ELREVEX.Views.Import.Formats;
using System.Collections.ObjectModel;
using System.Reflection;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Help;
using CsvHelper.Configuration;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class GuideLineClassMapViewModel : ClassMapViewModel
  {
    public GuideLineClassMapViewModel()
    {
      // The map goes to the field rather than the ClassMap property so the generated change
      // handler does not rebuild the list from the map.
      _classMap = new GuideLineClassMap();

      // Collection initialiser entries go through plain Add, so no duplicate check runs; nameof
      // keeps each lookup in step with the property names of GuideLineVO.
      PropViewModelCollection = new DistinctPropertyViewModelCollection()
      {
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.LineName))!),
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.StartLatitude))!)
        {
          // Each coordinate lists both a decimal degree and an NMEA degree-decimal-minute format
          // option.
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new DecimalDegreeFormatVM(),
            new DegreeDecimalMinuteNmeaFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.StartLongitude))!)
        {
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new DecimalDegreeFormatVM(),
            new DegreeDecimalMinuteNmeaFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.EndLatitude))!)
        {
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new DecimalDegreeFormatVM(),
            new DegreeDecimalMinuteNmeaFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.EndLongitude))!)
        {
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new DecimalDegreeFormatVM(),
            new DegreeDecimalMinuteNmeaFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO).GetProperty(nameof(GuideLineVO.IsTie))!)
      };
    }
  }

  internal class GuideLine_NMEAClassMapViewModel : ClassMapViewModel
  {
    public GuideLine_NMEAClassMapViewModel()
    {
      _classMap = new GuideLineClassMap_NMEA();

      PropViewModelCollection = new DistinctPropertyViewModelCollection()
      {
        new PropInfoVM(typeof(GuideLineVO_NMEA).GetProperty(nameof(GuideLineVO_NMEA.StartLatHemisphere))!)
        {
          // Each hemisphere entry carries the hemisphere help topic and a sign format that matches
          // its axis, latitude or longitude.
          HelpId = HelpId.ImportHemisphereFormat,
          Filter = new FilterVM("Position", true),
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new LatToSignFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO_NMEA).GetProperty(nameof(GuideLineVO_NMEA.StartLonHemisphere))!)
        {
          HelpId = HelpId.ImportHemisphereFormat,
          Filter = new FilterVM("Position", true),
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new LonToSignFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO_NMEA).GetProperty(nameof(GuideLineVO_NMEA.EndLatHemisphere))!)
        {
          HelpId = HelpId.ImportHemisphereFormat,
          Filter = new FilterVM("Position", true),
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new LatToSignFormatVM(),
          },
        },
        new PropInfoVM(typeof(GuideLineVO_NMEA).GetProperty(nameof(GuideLineVO_NMEA.EndLonHemisphere))!)
        {
          HelpId = HelpId.ImportHemisphereFormat,
          Filter = new FilterVM("Position", true),
          FormatOptions = new ObservableCollection<FormatVM>()
          {
            new LonToSignFormatVM(),
          },
        },
      };
    }
  }

  /// <summary>
  /// None of these four members is optional or defaulted, so Validate reports any hemisphere left
  /// unmapped, unlike LatLonNmeaClassMap.
  /// </summary>
  internal class GuideLineClassMap_NMEA : ClassMap<GuideLineVO_NMEA>
  {
    public GuideLineClassMap_NMEA()
    {
      Map(x => x.StartLatHemisphere);
      Map(x => x.StartLonHemisphere);
      Map(x => x.EndLatHemisphere);
      Map(x => x.EndLonHemisphere);
    }
  }
}
