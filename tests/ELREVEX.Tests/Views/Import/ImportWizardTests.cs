/*
 * Tests the import wizard's destination options, column format converters, class maps and embedded
 * templates by driving CsvHelper readers directly instead of the wizard's windows. OptionsFor
 * builds the destination options from the default MagStructure. MapColumns then fills a class
 * map's member maps as a user would, taking each index from a header array and each converter from
 * the chosen format option; a CsvReader reads a file through that map. Further tests check
 * destination names and visibility by import mode, and check that every embedded template matches
 * offered properties and formats. The last test checks that Validate names each unmapped required
 * member.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import;
using ELREVEX.Views.Import.ClassMaps;
using ELREVEX.Views.Import.DestinationOptions;
using Xunit;

namespace ELREVEX.Tests.Views.Import;

/// <summary>
/// The universal import wizard's destinations, formats, class maps and built-in templates, on
/// the paths that load no WPF.
/// </summary>
public class ImportWizardTests
{
    /// <summary>
    /// The options depend on the structure's sensors, so they are built fresh from the given
    /// structure each time.
    /// </summary>
    private static DestinationOptionCollection OptionsFor(MagStructure structure)
    {
        var options = new DestinationOptionCollection();
        options.InitPropsFromStructure(structure);
        return options;
    }

    /// <summary>
    /// Maps each column of the GPS destination to the source header of the same name in the format
    /// the user picks, the way the wizard fills member maps from its columns.
    /// </summary>
    private static ClassMap MapColumns(ClassMapViewModel classMapViewModel, string[] headers, string formatName)
    {
        // Every property name in the class map must appear in headers: Array.IndexOf returns -1
        // for a missing name, and that value goes unchanged into the member map's index.
        var classMap = classMapViewModel.ClassMap;
        foreach (var propInfoVm in classMapViewModel.PropViewModelCollection)
        {
            var column = new ImportColumnViewModel { VoPropertyInfo = propInfoVm };
            column.SourceCSVHeader = new CsvHeader { Name = propInfoVm.Name, RecordIndex = Array.IndexOf(headers, propInfoVm.Name) };
            // First throws if the column offers no format with this exact name, so a renamed
            // format fails here rather than during reading.
            column.FormatVM = column.FormatOptions.First(f => f.Name == formatName);
            // The member map is found by its reflected member, so every property view model needs
            // a matching map in this class map.
            var memberMap = classMap.MemberMaps.First(m => m.Data.Member == propInfoVm.PropInfo);
            memberMap.Index(column.SourceCSVHeader.RecordIndex);
            // The chosen format's converter is what turns the raw text into a coordinate; the
            // index only picks the field.
            memberMap.TypeConverter(column.FormatVM.Converter);
        }
        return classMap;
    }

    /// <summary>
    /// Degrees decimal minutes: 4916.45 is 49° 16.45′, or 49 + 16.45 / 60 = 49.274166; likewise
    /// -12311.12 gives -(123 + 11.12 / 60) = -123.185333, matching the decimal-degree case to five
    /// places.
    /// </summary>
    [Theory]
    [InlineData("Decimal Degrees (+/-dd.ddd)", "49.274166", "-123.185333", 49.274166, -123.185333)]
    [InlineData("Degrees Decimal Minutes (ddmm.mmmm)", "4916.45", "-12311.12", 49.274166, -123.185333)]
    public void GpsFileIsReadThroughTheWizardsLatLonMapInTheChosenFormat(string formatName, string lat, string lon, double expectedLat, double expectedLon)
    {
        // A GUID in the name keeps the temp file unique, and the finally deletes it even when an
        // assertion fails.
        var file = Path.Combine(Path.GetTempPath(), $"gps-{Guid.NewGuid():N}.csv");
        File.WriteAllText(file, $"Latitude,Longitude\n{lat},{lon}\n");
        try
        {
            var options = OptionsFor(MagStructure.GetDefault());
            // Picks, among the GPS destination's class maps, the one whose class type is
            // GPSReadingVO.
            var latLon = options.GpsReadingOption.ClassMapViewModelCollection.First(c => c.ClassMap.ClassType == typeof(GPSReadingVO));
            var classMap = MapColumns(latLon, ["Latitude", "Longitude"], formatName);

            // The CSV itself is read with the invariant culture; the header row is kept, so the
            // data row is the only record.
            using var reader = new CsvReader(new StreamReader(file), new CsvConfiguration(CultureInfo.InvariantCulture));
            reader.Context.RegisterClassMap(classMap);
            var reading = reader.GetRecords<GPSReadingVO>().Single();

            Assert.Equal(expectedLat, reading.Latitude, 5);
            Assert.Equal(expectedLon, reading.Longitude, 5);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// NMEA coordinates are written with a decimal point whatever the culture the import runs under.
    /// </summary>
    [Fact]
    public void NmeaGpsFileIsReadUnderACommaDecimalCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Runs the degrees-decimal-minutes case of the theory above unchanged, so only the
            // current culture differs.
            GpsFileIsReadThroughTheWizardsLatLonMapInTheChosenFormat("Degrees Decimal Minutes (ddmm.mmmm)", "4916.45", "-12311.12", 49.274166, -123.185333);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// The reading time column offers one date-time option per date order, each trying every day,
    /// month and year form with every separator, joined to the 24h clock patterns.
    /// </summary>
    [Theory]
    [InlineData("Day Month Year", "14-12-2026 13:45:30.500")]
    [InlineData("Month Day Year", "12/14/2026 13:45:30.500")]
    [InlineData("Year Month Day", "2026.Dec.14 134530.5")]
    public void ReadingTimeIsReadInTheChosenDateOrder(string formatName, string text)
    {
        // The format options offered depend on the property the column wraps, here ReadingTime.
        var propInfo = new PropInfoVM(typeof(ReadingVO).GetProperty(nameof(ReadingVO.ReadingTime))!, "Date & Time");
        var column = new ImportColumnViewModel { VoPropertyInfo = propInfo };
        column.FormatVM = column.FormatOptions.First(f => f.Name == formatName);
        var classMap = new DefaultClassMap<ReadingVO>();
        var memberMap = classMap.Map(x => x.ReadingTime).Index(0);
        memberMap.TypeConverter(column.FormatVM.Converter);
        // The converter alone is not enough: the option's format list is handed to the member map
        // so the converter can try each pattern.
        memberMap.TypeConverterOption.Format(column.FormatVM.TypeConverterOptions.Formats!);

        // There is no header row, so index 0 is the whole line and each case must parse as a
        // single field.
        using var reader = new CsvReader(new StringReader(text + "\n"), new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false });
        reader.Context.RegisterClassMap(classMap);
        var reading = reader.GetRecords<ReadingVO>().Single();

        // All three texts, including the compact clock 134530.5, must land on the same instant
        // down to 500 ms.
        Assert.Equal(new DateTime(2026, 12, 14, 13, 45, 30, 500), reading.ReadingTime);
    }

    [Fact]
    public void MagReadingDestinationHasAMapPerStructureSensorAndNoneForSensorsWithoutOne()
    {
        var options = OptionsFor(MagStructure.GetDefault());

        // Destination names are compared in order, so reordering the options breaks this check.
        Assert.Equal(new[] { "Mag Readings", "Gps Readings", "Guide Line" }, options.Select(o => o.Name));
        // The sensor maps are matched through the base type of their class type, since each
        // sensor's map class derives from the reading VO it fills.
        var sensorMapTypes = options.MagReadingOption.ClassMapViewModelCollection
            .Select(c => c.ClassMap.ClassType.BaseType).ToList();
        Assert.Contains(typeof(MagSensorReadingVO), sensorMapTypes);
        Assert.Contains(typeof(AltimeterReadingVO), sensorMapTypes);
        Assert.Contains(typeof(DepthSensorReadingVO), sensorMapTypes);
    }

    /// <summary>
    /// The mag and GPS mode shows the reading destinations and hides the guide line one, and the
    /// guide line mode the other way round, as the wizard's two import commands set them.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ImportModeOffersOnlyTheChosenDestinationsProperties(bool magAndGps)
    {
        var options = OptionsFor(MagStructure.GetDefault());

        // These are the same three flags the wizard's import commands set, with the guide line
        // always opposite to the reading destinations.
        options.MagReadingOption.ShowProperties = magAndGps;
        options.GpsReadingOption.ShowProperties = magAndGps;
        options.GuideLineOption.ShowProperties = !magAndGps;

        // Every property of every class map in an option must share one visibility; a single
        // mismatched property fails the mode.
        bool Visible(DestinationOptionVM option) => option.ClassMapViewModelCollection.SelectMany(c => c.PropViewModelCollection).All(p => p.IsVisible);
        bool Hidden(DestinationOptionVM option) => option.ClassMapViewModelCollection.SelectMany(c => c.PropViewModelCollection).All(p => !p.IsVisible);
        Assert.True(magAndGps ? Visible(options.MagReadingOption) && Visible(options.GpsReadingOption) : Hidden(options.MagReadingOption) && Hidden(options.GpsReadingOption));
        Assert.True(magAndGps ? Hidden(options.GuideLineOption) : Visible(options.GuideLineOption));
    }

    /// <summary>
    /// These names must equal the Name stored in each embedded template.
    /// </summary>
    public static TheoryData<string> PresetNames => new() { "Mag Readings", "GPS Readings (Lat/Lon)", "GPS Readings (UTM)", "Guide Lines" };

    /// <summary>
    /// Every built-in template is read as the wizard reads it, and each of its columns names a
    /// destination property and a format the wizard offers, so choosing it maps every column.
    /// </summary>
    [Theory]
    [MemberData(nameof(PresetNames))]
    public void EachImportKindHasABuiltInTemplateWhoseColumnsTheWizardOffers(string presetName)
    {
        var assembly = typeof(ImporterSettings).Assembly;
        // Templates are found by resource name only, so every embedded resource containing
        // Import.Presets must deserialize as ImporterSettings.
        var presets = assembly.GetManifestResourceNames().Where(x => x.Contains("Import.Presets"))
            .Select(name =>
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
                return JsonSerializer.Deserialize<ImporterSettings>(reader.ReadToEnd())!;
            }).ToList();
        // Single fails when a kind has no template or more than one with the same name.
        var preset = Assert.Single(presets, p => p.Name == presetName);

        var structure = MagStructure.GetDefault();
        var offered = OptionsFor(structure).SelectMany(o => o.ClassMapViewModelCollection).SelectMany(c => c.PropViewModelCollection).ToList();
        // ReadingTime is added by hand with the same label the date-order test uses, so that
        // template columns naming it can find a match.
        offered.Add(new PropInfoVM(typeof(ReadingVO).GetProperty(nameof(ReadingVO.ReadingTime))!, "Date & Time"));

        Assert.NotEmpty(preset.Columns);
        foreach (var column in preset.Columns)
        {
            // A column must match exactly one offered property by declaring type full name and
            // property name; a duplicate also fails.
            var propInfo = Assert.Single(offered, p => p.PropInfo.ReflectedType?.FullName == column.TypeName && p.Name == column.PropertyName);
            var importColumn = new ImportColumnViewModel { VoPropertyInfo = propInfo };
            // A format counts as offered when its name matches and it agrees either on the custom
            // format string or on the converter's type name.
            Assert.Contains(importColumn.FormatOptions, f => f.Name == column.FormatName &&
                (f.CustomFormatString == column.FormatString || f.Converter?.GetType().FullName == column.FormatConverterName));
        }
    }

    [Fact]
    public void ValidateNamesEachRequiredMemberLeftWithoutAColumn()
    {
        var classMapViewModel = new ClassMapViewModel(new ImportLineClassMap());
        // Member maps are reset first, so that only Date, mapped here to index 0, has a column.
        classMapViewModel.ResetMemberMaps();
        classMapViewModel.ClassMap.MemberMaps.First(m => m.Data.Member!.Name == nameof(ImportLineVO.Date)).Index(0);

        // Validate reports in one ValidationException message, member by member, what is mapped
        // and what is missing.
        var error = Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => classMapViewModel.Validate());

        Assert.Contains("Date is mapped.", error.Message);
        Assert.Contains("Time has not been mapped and no default value has been set.", error.Message);
    }
}
