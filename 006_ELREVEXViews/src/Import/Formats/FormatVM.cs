/*
 * Holds the choices for how a source column is read: a collection that accepts a format only once,
 * and preset formats that each pair a display name with a CsvHelper type converter. InsertItem
 * drops null items and any item whose Name matches an existing entry when either their
 * CustomFormatString values are equal or their converters have the same full type name. Because
 * Add and Insert both route through InsertItem, a rejected item is dropped silently rather than
 * raising an error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CsvHelper.TypeConversion;
using ELREVEX.Views.Import.Columns;
using ELREVEX.Views.Import.TypeConverters.LatLon;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ELREVEX.Views.Import.Formats;

internal class DistinctFormatViewModelCollection : ObservableCollection<FormatVM>
{
    protected override void InsertItem(int index, FormatVM item)
    {
        if (item == null) { return; }
        
        // Converter types are compared only when the item being added has a converter; the one
        // already in the list may be null.
        if (this.Any(x => item.Name == x.Name && 
                          (x.CustomFormatString == item.CustomFormatString || (item.Converter != null && x.Converter?.GetType().FullName == item.Converter.GetType().FullName))
            ))
        {
            // Returning without calling the base method means no CollectionChanged event is raised
            // for a rejected item.
            return;
        }
        
        base.InsertItem(index, item);
    }
}

internal class DecimalDegreeFormatVM : FormatVM
{
    public DecimalDegreeFormatVM()
    {
        Name = "Decimal Degrees (+/-dd.ddd)";
        Converter = new DoubleConverter();
    }
}

internal class DegreeDecimalMinuteNmeaFormatVM : FormatVM
{
    public DegreeDecimalMinuteNmeaFormatVM()
    {
        Name = "Degrees Decimal Minutes (ddmm.mmmm)";
        Converter = new TypeConverters.DegreeDecimalMinuteNmea();
    }
}

internal class DegreeDecimalMinutesFormatVM : FormatVM
{
    public DegreeDecimalMinutesFormatVM()
    {
        Name = "Degrees Decimal Minutes (dd° mm.mmm′ N/S or E/W";
        Converter = new TypeConverters.DegreeDecimalMinuteConverter();
    }
}

internal class DegreeMinutesSecondsFormatVM : FormatVM
{
    public DegreeMinutesSecondsFormatVM()
    {
        Name = "Degrees Minutes Seconds (dd° mm′ ss″ N/S or E/W)";
        Converter = new TypeConverters.DegreeMinuteSecConverter();
    }
}

internal class LonToSignFormatVM : FormatVM
{
    public LonToSignFormatVM()
    {
        // Shares its converter type with LatToSignFormatVM, so only the different Name keeps the
        // two from being treated as duplicates in the collection.
        Name = "E or W";
        Converter = new LatLonToSignConverter();
    }
}
internal class LatToSignFormatVM : FormatVM
{
    public LatToSignFormatVM()
    {
        Name = "N or S";
        Converter = new LatLonToSignConverter();
    }
}
