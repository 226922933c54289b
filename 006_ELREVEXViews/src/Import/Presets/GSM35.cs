/*
 * Defines a fixed import preset that maps eight named columns of a delimited source file onto
 * properties of several reading value objects. The constructor sets the display name, fills the
 * inherited column list with one ImportColumnPreset per source column, and then clears the dirty
 * flag. Each entry pairs a source header with a target type and property, a readable format label,
 * and a converter. The converter is given as the full name of its type, held in a string, not as a
 * type.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import;
using ELREVEX.Views.Import.Columns;
using ELREVEX.Views.Import.TypeConverters;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ELREVEX.Views.Import.Presets
{
    /// <summary>
    /// Declares no members of its own. All behaviour comes from ImporterSettingsViewModel, and this
    /// class only fills in preset values when it is constructed.
    /// </summary>
    class GSM35 : ImporterSettingsViewModel
    {
        #region Constructor

        public GSM35()
        {
            // The display label for this preset. It is assigned before the column list is built.
            Name = "GSM 35";

            // Col 1
            // information for the Expected TimeOnly column
            _columns = new List<ImportColumnPreset>()
            {
                new ImportColumnPreset()
                {
                    // The target type and the converter are stored as full-name strings. Renaming
                    // or moving ImportLineVO or TimeOnlyConverter therefore changes these stored
                    // values. FormatString is null in every entry, so the format label is the only
                    // format detail kept. Entry 5 uses InvertBoolConverter, and entry 8 (Date)
                    // gives String.Empty instead of a converter name.
                    TypeName = typeof(ImportLineVO).FullName,
                    PropertyName = "Time",
                    SourceColumnName = "time",
                    FormatName = "24h Clock",
                    FormatString = null,
                    FormatConverterName = typeof(TimeOnlyConverter).FullName,
                },
                // Col 2
                new ImportColumnPreset()
                {
                    TypeName = typeof(GPSReadingVO).FullName,
                    PropertyName = "Latitude",
                    SourceColumnName = "latitude",
                    FormatName = "Decimal Degrees (\\u002B/-dd.ddd)",
                    FormatString = null,
                    FormatConverterName = typeof(DoubleConverter).FullName,
                },
                // Col 3
                new ImportColumnPreset()
                {
                    TypeName = typeof(GPSReadingVO).FullName,
                    PropertyName = "Longitude",
                    SourceColumnName = "longitude",
                    FormatName = "Decimal Degrees (\\u002B/-dd.ddd)",
                    FormatString = null,
                    FormatConverterName = typeof(DoubleConverter).FullName,
                },
                // Col 4
                new ImportColumnPreset()
                {
                    TypeName = typeof(AltimeterReadingVO).FullName,
                    PropertyName = "Altitude",
                    SourceColumnName = "laser",
                    FormatName = "Number",
                    FormatString = null,
                    FormatConverterName = typeof(DoubleConverter).FullName,
                },
                // Col 5
                new ImportColumnPreset()
                {
                    TypeName = typeof(MagSensorReadingVO).FullName,
                    PropertyName = "Unlocked",
                    SourceColumnName = "L",
                    FormatName = "Binary (1/0)",
                    FormatString = null,
                    FormatConverterName = typeof(InvertBoolConverter).FullName,
                },
                // Col 6
                new ImportColumnPreset()
                {
                    TypeName = typeof(MagSensorReadingVO).FullName,
                    PropertyName = "Mag Field",
                    SourceColumnName = "nT",
                    FormatName = "Decimal",
                    FormatString = null,
                    FormatConverterName = typeof(DoubleConverter).FullName,
                },
                // Col 7
                new ImportColumnPreset()
                {
                    TypeName = typeof(MagSensorReadingVO).FullName,
                    PropertyName = "Mag Signal Strength",
                    SourceColumnName = "ampl",
                    FormatName = "Decimal",
                    FormatString = null,
                    FormatConverterName = typeof(Int32Converter).FullName,
                },
                // Col 8
                new ImportColumnPreset()
                {
                    TypeName = typeof(ImportLineVO).FullName,
                    PropertyName = "Date",
                    SourceColumnName = "mm/dd/yyyy",
                    FormatName = "Month Day Year",
                    FormatString = null,
                    FormatConverterName = String.Empty,
                },
            };

            // Cleared last, after Name and the column list are assigned, so a newly built preset
            // starts out flagged as not dirty whatever those assignments did.
            IsDirty = false;
        }

        #endregion
    }
}
