/*
 * Checks the database upgrade and value conversions without opening a database. Migration classes
 * are read through their MigrationAttribute ids and through the operation lists that Up and Down
 * build. LegacyConverter is fed single MagReading rows. BaseStationFieldCalculator is driven
 * through a subclass that skips its constructor and injects readings. The calculator tests rely on
 * state kept between calls, since PrevReading persists from one CalcBaseMagField call to the next.
 */
using System.Runtime.CompilerServices;
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.DataAccess.Migrations;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Xunit;

namespace ELREVEX.Tests.DataAccess;

/// <summary>
/// Database upgrade: the migrations EF Core finds and applies in order, and what each one's
/// Up does against its Down.
/// </summary>
public class MigrationTests
{
    /// <summary>
    /// The order here is the order the ids must sort into, so a migration added out of ordinal id
    /// order fails the first test.
    /// </summary>
    private static readonly Type[] _migrations =
    [
        typeof(Initialize), typeof(GeoImage_AddNameNotes), typeof(GeoImage_GeoMatrixAsJSON), typeof(MagReading_Normalized),
        typeof(MagSensorReadingVO_MagFlagsAsInt), typeof(GeoImage_RevertToBin), typeof(MagStructure_ConvertToTable),
        typeof(Structure_AddLastMainSensorSlotId)
    ];

    [Fact]
    public void EveryMigrationHasAnIdAndTheIdsRunInOrder()
    {
        // Single throws if a type lacks the attribute or carries it more than once, so a migration
        // without exactly one id fails here.
        var ids = _migrations.Select(t => Attribute.GetCustomAttributes(t, typeof(MigrationAttribute)).Cast<MigrationAttribute>().Single().Id).ToList();

        // The listed order must equal the ordinal sort of the ids: ids "001_A" then "002_B" pass,
        // but swapped they fail.
        Assert.Equal(ids.OrderBy(id => id, StringComparer.Ordinal), ids);
        // Two equal ids would still pass the ordering check as equal neighbours, so distinctness
        // is checked on its own.
        Assert.Equal(ids.Count, ids.Distinct().Count());
    }

    [Fact]
    public void InitializeCreatesTheTablesItsDownDrops()
    {
        var migration = new Initialize();

        // UpOperations and DownOperations hold the operations that running Up and Down produced,
        // and no database is touched. The names are sorted so that Down may drop the tables in any
        // order.
        var created = migration.UpOperations.OfType<CreateTableOperation>().Select(o => o.Name).Order();
        var dropped = migration.DownOperations.OfType<DropTableOperation>().Select(o => o.Name).Order();

        Assert.Equal(dropped, created);
    }

    [Fact]
    public void MagStructureConvertToTableUpIsTheReverseOfDown()
    {
        var migration = new MagStructure_ConvertToTable();
        var up = migration.UpOperations;
        var down = migration.DownOperations;

        // The tables Up creates must be those Down drops, in any order.
        Assert.Equal(down.OfType<DropTableOperation>().Select(o => o.Name).Order(), up.OfType<CreateTableOperation>().Select(o => o.Name).Order());
        // These lists are not sorted, so Down must recreate the tables Up drops in the same
        // sequence.
        Assert.Equal(down.OfType<CreateTableOperation>().Select(o => o.Name), up.OfType<DropTableOperation>().Select(o => o.Name));
        // Each rename in Down must undo the matching rename in Up, in the same sequence. Up's
        // (table, A to B) is compared as (table, B, A), so it must pair with Down's (table, B to
        // A).
        Assert.Equal(down.OfType<RenameColumnOperation>().Select(o => (o.Table, o.NewName, o.Name)),
                     up.OfType<RenameColumnOperation>().Select(o => (o.Table, o.Name, o.NewName)));
    }
}

/// <summary>
/// Upgrade of surveys from releases before 1.1: LegacyConverter turns a MagReading row into a
/// device reading.
/// </summary>
public class LegacyConverterTests
{
    /// <summary>
    /// Only Drone keeps InvalidAltitude as it is. For Boat, both the marker and a null column
    /// become NaN, and an ordinary value passes through unchanged.
    /// </summary>
    [Theory]
    [InlineData("Drone", LegacyConverter.InvalidAltitude, LegacyConverter.InvalidAltitude)]
    [InlineData("Boat", LegacyConverter.InvalidAltitude, double.NaN)]
    [InlineData("Boat", null, double.NaN)]
    [InlineData("Boat", 12.5, 12.5)]
    public void ConvertAltitudeKeepsTheMarkerValueForDronesOnly(string vehicle, double? stored, double expected)
    {
        var structure = MagStructure.GetDefault();
        // Only the vehicle differs from the default structure, so the result depends on the
        // vehicle alone. Single fails the test if the name is missing from Vehicle.Vehicles or
        // appears twice.
        structure.Vehicle = Vehicle.Vehicles.Single(v => v.Name == vehicle);

        Assert.Equal(expected, LegacyConverter.ConvertAltitude(stored, structure));
    }

    [Fact]
    public void ConvertedReadingTakesMissingTimesFromReadingTimeAndMissingValuesAsNaN()
    {
        var readingTime = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        // The legacy row has a single time, and the converted reading must copy it into all three
        // of its times. Flag and Depth are null to reach the missing-value paths.
        var legacy = new MagReading { ReadingTime = readingTime, MagneticField = 50123.4, Flag = null, Depth = null };

        var reading = LegacyConverter.ConvertMagReadingToDeviceReading(MagStructure.GetDefault(), legacy);

        Assert.Equal(50123.4, reading.MagneticField);
        Assert.Equal(readingTime, reading.GPSTime);
        Assert.Equal(readingTime, reading.MagReadingTime);
        Assert.Equal(readingTime, reading.SystemTime);
        // A missing flag converts to 0, while a missing depth converts to NaN.
        Assert.Equal(0, reading.Flag);
        Assert.True(double.IsNaN(reading.Depth));
        Assert.False(reading.WeakSignal);
    }
}

/// <summary>
/// Base station correction: the base field at a survey reading's time, from the base station
/// readings on either side of it.
/// </summary>
public class BaseStationFieldCalculatorTests
{
    /// <summary>
    /// Reading and query times are all minute offsets from this instant, so only their differences
    /// matter.
    /// </summary>
    private static readonly DateTime _t0 = new(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The calculator as its constructor leaves it, with these readings in place of the stored ones.
    /// </summary>
    private class Calculator : BaseStationFieldCalculator
    {
        /// <summary>
        /// Builds a calculator whose readings are the given (minutes after _t0, field) pairs, kept
        /// in the order given.
        /// </summary>
        public static Calculator With(params (int Minutes, double Field)[] readings)
        {
            // GetUninitializedObject runs no constructor, so every field starts at its default.
            // Readings and the Reset call below supply what the calculation uses.
            var calculator = (Calculator)RuntimeHelpers.GetUninitializedObject(typeof(Calculator));
            var structure = MagStructure.GetDefault();
            calculator.Readings = readings.Select(r =>
            {
                var reading = new MagReadingVO(false) { ReadingTime = _t0.AddMinutes(r.Minutes) };
                reading.InitSensorLists(structure);
                reading.MagneticField = r.Field;
                return reading;
            }).ToList();
            // Reset runs after Readings is assigned, so it works on the injected list.
            calculator.Reset();
            return calculator;
        }
    }

    /// <summary>
    /// Readings are 0 min → 50000, 10 → 50020 and 20 → 50040. At 5 min the time is halfway between
    /// the first two readings, giving 50010, and at 15 min it gives 50030. At -5 min the first
    /// field is held, and at 30 min the last.
    /// </summary>
    [Theory]
    [InlineData(-5, 50000)]
    [InlineData(5, 50010)]
    [InlineData(15, 50030)]
    [InlineData(30, 50040)]
    public void FieldIsInterpolatedBetweenReadingsAndHeldBeyondThem(int minutes, double expected)
    {
        var calculator = Calculator.With((0, 50000), (10, 50020), (20, 50040));

        // Compared to six decimal places, because the interpolation is done in floating point.
        Assert.Equal(expected, calculator.CalcBaseMagField(_t0.AddMinutes(minutes)), 6);
    }

    [Fact]
    public void AnEarlierTimeAfterALaterOneIsInterpolatedBetweenTheReadingsAroundIt()
    {
        // The fourth reading falls back to 50000, so 25 min lies halfway between 50040 and 50000,
        // giving 50020.
        var calculator = Calculator.With((0, 50000), (10, 50020), (20, 50040), (30, 50000));

        Assert.Equal(50020, calculator.CalcBaseMagField(_t0.AddMinutes(25)), 6);
        // After that query, PrevReading is the 20-minute reading, the last one at or before the
        // requested time.
        Assert.Equal(_t0.AddMinutes(20), calculator.PrevReading!.ReadingTime);
        // An earlier time must be searched for back from PrevReading: 5 min lies between 50000 and
        // 50020, giving 50010.
        Assert.Equal(50010, calculator.CalcBaseMagField(_t0.AddMinutes(5)), 6);
    }
}

/// <summary>
/// The conversions the storages use between nullable columns and the NaN the readings carry.
/// </summary>
public class SqlValueConversionTests
{
    /// <summary>
    /// Covers both null forms a cell can arrive as, DBNull and a plain null, plus an int cell that
    /// must come back as a double.
    /// </summary>
    public static TheoryData<object, double> StoredValues => new()
    {
        { DBNull.Value, double.NaN },
        { null!, double.NaN },
        { 3.5, 3.5 },
        { 7, 7.0 }
    };

    [Theory]
    [MemberData(nameof(StoredValues))]
    public void DoubleOrNaNReadsMissingValuesAsNaN(object stored, double expected)
    {
        // DoubleOrNaN extends object, so it can be called on the null case as well.
        Assert.Equal(expected, stored.DoubleOrNaN());
    }

    [Theory]
    [InlineData(double.NaN, null)]
    [InlineData(-2.25, -2.25)]
    public void DoubleOrEFCoreNullWritesNaNAsNull(double value, double? expected)
    {
        // NaN has no column form, so it is written as null: a null double? for EF Core, and
        // DBNull.Value for an ADO.NET parameter.
        Assert.Equal(expected, value.DoubleOrEFCoreNull());
        // For a value other than NaN, the boxed double is expected, and Assert.Equal compares it
        // with the object returned.
        Assert.Equal(expected is null ? DBNull.Value : value, SQLUtils.DoubleOrDBNull(value));
    }
}
