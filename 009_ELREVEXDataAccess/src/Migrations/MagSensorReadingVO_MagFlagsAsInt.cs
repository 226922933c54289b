/*
 * Adds an integer MagFlags column to MagSensorReading and fills it by packing four existing
 * condition columns into bit positions; Down removes the column again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    /// <inheritdoc />
    public partial class MagSensorReadingVO_MagFlagsAsInt : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets the non-nullable column be added to a table that already has
            // rows, before the update below sets the real values.
            migrationBuilder.AddColumn<int>(
                name: "MagFlags",
                table: "MagSensorReading",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The check covers the whole Magnetometer table, so one PodArray row moves every
            // reading to the upper bits: Weak=1 and Mistuned=1 gives 16+128=144 instead of 1+8=9.
            migrationBuilder.Sql("IF EXISTS(SELECT * FROM Magnetometer WHERE [Structure].value('(MagStructure/MagType)[1]', 'nvarchar(50)') = 'PodArray') " +
                "BEGIN " +
                    "UPDATE [MagSensorReading] SET MagFlags = ((Weak * 16) + (Poor * 32) + (GradientCondition * 64) + (Mistuned * 128)) " +
                "END " +
                "ELSE " +
                "BEGIN " +
                    "UPDATE [MagSensorReading]" +
                    "SET MagFlags = ((Weak * 1) + (Poor * 2) + (GradientCondition * 4) + (Mistuned * 8)) " +
                "END");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the packed column is dropped, and the four source columns are left in place.
            migrationBuilder.DropColumn(
                name: "MagFlags",
                table: "MagSensorReading");
        }
    }
}
