#pragma warning disable 612, 618
using System;
using ELREVEX.DataAccess.EFCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    public partial class MagStructure_ConvertToTable : Migration
    {
        /// <summary>
        /// Reverts the slot-based schema: drops the new tables, renames each reading table's SlotId
        /// back to Position, and recreates StructureHistory. The readings keep their stored values
        /// through the rename, so afterwards Position holds whatever slot ids were saved.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in this order so each one goes before any table it may reference,
            // with SensorSlotChange first and Frame last.
            migrationBuilder.DropTable(
                name: "SensorSlotChange");

            migrationBuilder.DropTable(
                name: "Sensor");

            migrationBuilder.DropTable(
                name: "Node");

            migrationBuilder.DropTable(
                name: "Slot");

            migrationBuilder.DropTable(
                name: "Structure");

            migrationBuilder.DropTable(
                name: "Frame");

            migrationBuilder.RenameColumn(
                name: "SlotId",
                table: "TiltSensorReading",
                newName: "Position");

            migrationBuilder.RenameColumn(
                name: "SlotId",
                table: "MagSensorReading",
                newName: "Position");

            migrationBuilder.RenameColumn(
                name: "SlotId",
                table: "FluxSensorReading",
                newName: "Position");

            migrationBuilder.RenameColumn(
                name: "SlotId",
                table: "DepthSensorReading",
                newName: "Position");

            migrationBuilder.RenameColumn(
                name: "SlotId",
                table: "AltimeterSensorReading",
                newName: "Position");

            // StructureHistory is recreated empty. Snapshots taken before the Up migration are not
            // restored here.
            migrationBuilder.CreateTable(
                name: "StructureHistory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    Xml = table.Column<string>(type: "xml", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StructureHistory", x => x.Id);
                });
        }
    }
}
