/*
 * Tests the export log's column choice: a helper builds a group of columns from headers, the
 * theory sets each column's wanted flag and reads the group and list tri-state, and the fact ticks
 * a whole group, then clears it and asks for only the position columns.
 */
using ELREVEX.Model.Export.Survey;
using ELREVEX.Views.ExportLog;
using Xunit;

namespace ELREVEX.Tests.Views.Import;

/// <summary>
/// The export log window's column choice: each column is wanted or not, a group shows all,
/// some (null) or none, and the grouped list follows its groups.
/// </summary>
public class ExportLogColumnTests
{
    /// <summary>
    /// Adds one column per header in the given order, so index i in the tests is the i-th header.
    /// </summary>
    private static SurveyExportColumnGroupVM Group(params string[] headers)
    {
        var group = new SurveyExportColumnGroupVM { GroupName = "Mag" };
        foreach (var header in headers)
        {
            group.Columns.Add(new SurveyExportColumnVM(new SurveyExportColumn { Header = header }));
        }
        return group;
    }

    [Theory]
    [InlineData(new[] { true, true, true }, true)]
    [InlineData(new[] { true, false, false }, null)]
    [InlineData(new[] { false, false, false }, false)]
    public void GroupAndListShowWhetherAllSomeOrNoColumnsAreWanted(bool[] wanted, bool? expected)
    {
        var group = Group("Field", "Latitude", "Longitude");
        var list = new GroupedExportColumnListVM();
        list.Groups.Add(group);
        // Runs before the loop, so the flags the loop writes are the last ones the asserts read.
        list.SetExportAllCommand.Execute(null);

        for (var i = 0; i < wanted.Length; i++)
        {
            group.Columns[i].IsExportWanted = wanted[i];
        }

        // With {true, false, false}, one of three columns is wanted, so both report null.
        Assert.Equal(expected, group.IsExportWholeGroupWanted);
        Assert.Equal(expected, list.ExportAllGroups);
    }

    [Fact]
    public void TickingAWholeGroupWantsEveryColumnAndLatLongPicksOnlyPositionColumns()
    {
        var group = Group("Field", "Latitude", "Longitude", "Easting");

        group.IsExportWholeGroupWanted = true;
        Assert.All(group.Columns, c => Assert.True(c.IsExportWanted));

        // Clearing first means only SetExportLatLong decides, so Field and Easting stay unwanted.
        group.SetExportNoColumns();
        group.SetExportLatLong(true);
        Assert.Equal(new[] { "Latitude", "Longitude" }, group.Columns.Where(c => c.IsExportWanted).Select(c => c.Header));
    }
}
