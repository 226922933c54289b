/*
 * Adds two integer slot-id columns to the Structure table on upgrade and drops the same two on
 * downgrade, so Down undoes exactly what Up creates.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    /// <inheritdoc />
    public partial class Structure_AddLastMainSensorSlotId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows already in the table get the default of -1 when
            // it is added.
            migrationBuilder.AddColumn<int>(
                name: "LastMainAltimeterSlotId",
                table: "Structure",
                type: "int",
                nullable: false,
                defaultValue: -1);

            migrationBuilder.AddColumn<int>(
                name: "LastMainDepthSensorSlotId",
                table: "Structure",
                type: "int",
                nullable: false,
                defaultValue: -1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns loses any slot ids stored in them, and running Up again
            // restores only the -1 default.
            migrationBuilder.DropColumn(
                name: "LastMainAltimeterSlotId",
                table: "Structure");

            migrationBuilder.DropColumn(
                name: "LastMainDepthSensorSlotId",
                table: "Structure");
        }
    }
}
