/*
 * Defines built-in importer presets as subclasses of ImporterSettingsViewModel, each setting a
 * display name and a fixed list of column mappings for one instrument's export layout. Each
 * ImportColumnPreset ties a source header (SourceColumnName) to a property on a reading
 * value-object type, together with a format display name and the full type name of the converter
 * used to parse it, or an empty string where none is given. The base parameterless constructor
 * runs first, so the default field range and UTC time zone stay in place. Setting Name through its
 * property marks the preset dirty, and two of the presets clear the flag again at the end.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import.Columns;
using ELREVEX.Views.Import.Properties;
using ELREVEX.Views.Import.TypeConverters;
using ELREVEX.Views.Import.TypeConverters.LatLon;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ELREVEX.Views.Import.Presets;

/// <summary>
/// Reads time as Unix seconds into ReadingVO.ReadingTime and takes heading, pitch, roll, depth and
/// position as doubles.
/// </summary>
internal class GaviaExplorerPreset : ImporterSettingsViewModel
{
    public GaviaExplorerPreset()
    {
        Name = "Iver AUV + Explorer";

        // Assigned through the Columns property, which raises a change notification; unlike the
        // other presets this constructor does not reset IsDirty afterwards.
        Columns = new List<ImportColumnPreset>()
        {
            new()
            {
                // Source names must match the CSV headers exactly, for example "timestamp"; the
                // converter is identified by its full type name string, not by an instance.
                TypeName = typeof(ReadingVO).FullName, PropertyName = nameof(ReadingVO.ReadingTime), SourceColumnName = "timestamp", FormatName = "Unix Time", FormatString = null, FormatConverterName = typeof(UnixTimeSecondsConverter).FullName
            },
            new()
            {
                TypeName = typeof(TiltSensorReadingVO).FullName, PropertyName = nameof(TiltSensorReadingVO.Heading), SourceColumnName = "heading", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(TiltSensorReadingVO).FullName, PropertyName = nameof(TiltSensorReadingVO.Pitch), SourceColumnName = "pitch", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(TiltSensorReadingVO).FullName, PropertyName = nameof(TiltSensorReadingVO.Roll), SourceColumnName = "roll", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(DepthSensorReadingVO).FullName, PropertyName = nameof(DepthSensorReadingVO.Depth), SourceColumnName = "depth", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Latitude), SourceColumnName = "latitude", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Longitude), SourceColumnName = "longitude", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)",
                FormatString = null, FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(AltimeterReadingVO).FullName, PropertyName = nameof(AltimeterReadingVO.Altitude), SourceColumnName = "altitude", FormatName = "Number", FormatString = null,
                FormatConverterName = ""
            },
            new()
            {
                TypeName = typeof(MagResponseStringVO).FullName, PropertyName = nameof(MagResponseStringVO.MagResponseString), SourceColumnName = "magresponse", FormatName = "Alphanumeric",
                FormatString = null, FormatConverterName = ""
            },
        };
    }
}

/// <summary>
/// Reads magnetic field, signal quality, position, time of day and elevation, with time parsed as a
/// time of day on ImportLineVO.
/// </summary>
internal class GSM19 : ImporterSettingsViewModel
{
    public GSM19()
    {
        Name = "GSM 19";

        // Written to the backing field, so no notification fires for the columns themselves; Name
        // above still notified, which is why IsDirty is cleared at the end.
        _columns = new List<ImportColumnPreset>()
        {
            new()
            {
                // "Mag Field" is a plain string rather than a nameof expression, so it is not
                // checked against a MagSensorReadingVO member at compile time.
                TypeName = typeof(MagSensorReadingVO).FullName, PropertyName = "Mag Field", SourceColumnName = "nT", FormatName = "Decimal", FormatString = null, FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Latitude), SourceColumnName = "/lat", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Longitude), SourceColumnName = "lon", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(ImportLineVO).FullName , PropertyName = nameof(ImportLineVO.Time), SourceColumnName = "time", FormatName = "24h Clock", FormatString = null,
                FormatConverterName = typeof(TimeOnlyConverter).FullName
            },
            new()
            {
                TypeName = typeof(AltimeterReadingVO).FullName, PropertyName = nameof(AltimeterReadingVO.Altitude), SourceColumnName = "elevation", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(MagSensorReadingVO).FullName, PropertyName = "Mag Signal Strength", SourceColumnName = "sq", FormatName = "Integer", FormatString = null,
                FormatConverterName = typeof(Int32Converter).FullName
            },
        };

        // Clears the dirty flag that setting Name raised, so the built-in preset starts out
        // unchanged.
        IsDirty = false;
    }
}

/// <summary>
/// Splits time and date into separate columns on ImportLineVO and maps the "L" column to
/// MagSensorReadingVO.Locked through InvertBoolConverter.
/// </summary>
internal class GSM35_BobMode : ImporterSettingsViewModel
{
    public GSM35_BobMode()
    {
        Name = "GSMP-35U_BOB";

        // Written to the backing field, as in GSM19, and followed by an IsDirty reset.
        _columns = new List<ImportColumnPreset>()
        {
            new()
            {
                // Header names are matched as written, including the leading slash in "/time"; the
                // date header is literally "mm/dd/yyyy" and has no converter name.
                TypeName = typeof(ImportLineVO).FullName, PropertyName = nameof(ImportLineVO.Time), SourceColumnName = "/time", FormatName = "24h Clock", FormatString = null, FormatConverterName = typeof(TimeOnlyConverter).FullName
            },
            new()
            {
                TypeName = typeof(MagSensorReadingVO).FullName, PropertyName = "Mag Field", SourceColumnName = "nT", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(MagSensorReadingVO).FullName, PropertyName = nameof(MagSensorReadingVO.SignalStrength), SourceColumnName = "ampl", FormatName = "Integer", FormatString = null,
                FormatConverterName = ""
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Latitude), SourceColumnName = "lat", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(GPSReadingVO).FullName, PropertyName = nameof(GPSReadingVO.Longitude), SourceColumnName = "lon", FormatName = "Decimal Degrees (\\u002B/-dd.ddd)", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(AltimeterReadingVO).FullName, PropertyName = nameof(AltimeterReadingVO.Altitude), SourceColumnName = "laser", FormatName = "Decimal", FormatString = null,
                FormatConverterName = typeof(DoubleConverter).FullName
            },
            new()
            {
                TypeName = typeof(MagSensorReadingVO).FullName, PropertyName = nameof(MagSensorReadingVO.Locked), SourceColumnName = "L", FormatName = "Binary (1/0)", FormatString = null,
                FormatConverterName = typeof(InvertBoolConverter).FullName
            },
            new()
            {
                TypeName = typeof(ImportLineVO).FullName , PropertyName = nameof(ImportLineVO.Date), SourceColumnName = "mm/dd/yyyy", FormatName = "Month Day Year", FormatString = null,
                FormatConverterName = ""
            },
        };     
        
        // Clears the dirty flag left by setting Name.
        IsDirty = false;
    }
}
