/*
 * Sets up the UTM position import with property view models for Easting, Northing and Zone. Each
 * is filtered as a position that discards its line by default, and Zone offers two input formats.
 * Before an import, a Zone with no column mapped takes its value from the import arguments.
 */
namespace ELREVEX.Views.Import.ClassMaps;

using System.Linq;
using CsvHelper.Configuration;
using Collections;
using Exceptions;
using Filters;
using Infrastructure.Commands;
using Infrastructure.VO;
using TypeConverters;
using TypeConverters.LatLon;

internal class UtmClassMapViewModel : ClassMapViewModel
{
    public UtmClassMapViewModel()
    {
        _classMap = new UtmClassMap();

        PropViewModelCollection = new DistinctPropertyViewModelCollection
        {
            new PropInfoVM(typeof(GPSReadingVO_UTM).GetProperty(nameof(GPSReadingVO_UTM.Easting))!)
            {
                Filter = new FilterVM("Position", defaultToDiscardLine:true)
            }, // ~537732
            new PropInfoVM(typeof(GPSReadingVO_UTM).GetProperty(nameof(GPSReadingVO_UTM.Northing))!){
                Filter = new FilterVM("Position", defaultToDiscardLine:true)
            }, // ~7715587
            new PropInfoVM(typeof(GPSReadingVO_UTM).GetProperty(nameof(GPSReadingVO_UTM.Zone))!){
                Filter = new FilterVM("Position", defaultToDiscardLine:true),
                FormatOptions = new()
                {
                    new FormatVM { Name = @"Hemisphere (+/-99 or 99N/S)", Converter = new HemisphereToUtmZoneConverter()},
                    new FormatVM { Name = @"Latitude Band (99A-Z)", Converter = new LatBandToUtmZoneConverter()}
                }
            }
        };
    }

    /// <summary>
    /// args must be a MagDataImportArgs, or the casts throw. An index of -1 means no column is
    /// mapped to Zone; a null zoneMap fails the pattern, so nothing is changed.
    /// </summary>
    public override void MergeWithImportArgs(AsyncImportArgs args)
    {
        // Update Default Zone if the user adds additional info.
        var zoneMap = ClassMap.MemberMaps.FirstOrDefault(x =>
            x.Data.Member is System.Reflection.PropertyInfo property &&
            property == typeof(GPSReadingVO_UTM).GetProperty(nameof(GPSReadingVO_UTM.Zone)))!;

        if (zoneMap is { Data.Index: -1 })
        {
            // A UtmZone of -1 marks the field as unset; any other value, such as 55, becomes the
            // default zone for every row.
            if (((MagDataImportArgs)args).UtmZone == -1)
                throw new ImportArgsException(@"UTM Zone not set, map a column to Zone or set the UTM Zone Field");
            zoneMap.Default(((MagDataImportArgs)args).UtmZone);
        }
    }
}
