/*
 * Creates a normalized layout for device readings: one DevReading parent row per reading, keyed by
 * an identity ReadingID, plus five child tables for altimeter, depth, flux-gate, magnetometer and
 * tilt sensor values. Each child row points back to its parent through a nullable DeviceReadingId.
 * Up creates the parent first, then each child with its foreign key, then the indexes. Down
 * removes the children before the parent. The two methods must stay mirror images, because EF Core
 * runs Down to undo exactly what Up created.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    public partial class MagReading_Normalized : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The parent table must exist before any child table, because each child's foreign key
            // names DevReading.ReadingID as its principal. ReadingID is an identity with seed 1
            // and step 1, so the database assigns 1, 2, 3 and so on, and inserts do not supply it.
            // Modified gets the server's UTC time only when an insert leaves the column out; an
            // explicit null is kept, since the column allows it.
            migrationBuilder.CreateTable(
                name: "DevReading",
                columns: table => new
                {
                    ReadingID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ReadingTime = table.Column<DateTime>(type: "datetime", nullable: false),
                    Modified = table.Column<DateTime>(type: "datetime", nullable: true, defaultValueSql: "(getutcdate())"),
                    GPSReadingID = table.Column<int>(type: "int", nullable: true),
                    SystemTime = table.Column<DateTime>(type: "datetime", nullable: false),
                    Deleted = table.Column<DateTime>(type: "datetime", nullable: true),
                    BaseStationCorrection = table.Column<double>(type: "float", nullable: true),
                    SignalQuality = table.Column<int>(type: "int", nullable: false),
                    LeakSensor = table.Column<int>(type: "int", nullable: false),
                    Flag = table.Column<int>(type: "int", nullable: false),
                    TotalGradient = table.Column<double>(type: "float", nullable: true),
                    HorizontalGradient = table.Column<double>(type: "float", nullable: true),
                    VerticalGradient = table.Column<double>(type: "float", nullable: true),
                    LongitudinalGradient = table.Column<double>(type: "float", nullable: true),
                    GPSTime = table.Column<DateTime>(type: "datetime", nullable: false),
                    MagReadingTime = table.Column<DateTime>(type: "datetime", nullable: false)
                },
                constraints: table =>
                {
                    // Rows are identified only by ReadingID. ReadingTime gets an ordinary
                    // non-unique index further down, so two readings with the same time are both
                    // accepted.
                    table.PrimaryKey("PK_DevReading", x => x.ReadingID);
                });

            // Every sensor table follows one pattern: its own identity Id, the measured values, a
            // nullable DeviceReadingId and a required Position. Many rows of one table can
            // reference the same DevReading row, which makes each relationship one-to-many.
            migrationBuilder.CreateTable(
                name: "AltimeterSensorReading",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Altitude = table.Column<double>(type: "float", nullable: true),
                    SignalStrength = table.Column<int>(type: "int", nullable: false),
                    DeviceReadingId = table.Column<int>(type: "int", nullable: true),
                    Position = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AltimeterSensorReading", x => x.Id);
                    // DeviceReadingId allows null, so an altimeter row can exist without a parent
                    // reading. No delete action is passed, so deleting a DevReading row is not
                    // cascaded to the altimeter rows that reference it.
                    table.ForeignKey(
                        name: "FK_AltimeterSensorReading_DevReading_DeviceReadingId",
                        column: x => x.DeviceReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID");
                });

            migrationBuilder.CreateTable(
                name: "DepthSensorReading",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Depth = table.Column<double>(type: "float", nullable: true),
                    DeviceReadingId = table.Column<int>(type: "int", nullable: true),
                    Position = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DepthSensorReading", x => x.Id);
                    // Same optional link as the altimeter table: depth rows keep their own Id and
                    // only point at a reading when DeviceReadingId is set.
                    table.ForeignKey(
                        name: "FK_DepthSensorReading_DevReading_DeviceReadingId",
                        column: x => x.DeviceReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID");
                });

            // MagX, MagY, MagZ and Magnitude are separate nullable floats. Nothing in the schema
            // ties Magnitude to the three components, so any consistency between them is left to
            // the code that writes the rows.
            migrationBuilder.CreateTable(
                name: "FluxSensorReading",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MagX = table.Column<double>(type: "float", nullable: true),
                    MagY = table.Column<double>(type: "float", nullable: true),
                    MagZ = table.Column<double>(type: "float", nullable: true),
                    Magnitude = table.Column<double>(type: "float", nullable: true),
                    DeviceReadingId = table.Column<int>(type: "int", nullable: true),
                    Position = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FluxSensorReading", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FluxSensorReading_DevReading_DeviceReadingId",
                        column: x => x.DeviceReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID");
                });

            // Field may be null, but SignalStrength, MeasurementTimeSpan and the four bit flags
            // are NOT NULL. Every insert must therefore carry a value for each of them, even when
            // no field value was measured.
            migrationBuilder.CreateTable(
                name: "MagSensorReading",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Field = table.Column<double>(type: "float", nullable: true),
                    SignalStrength = table.Column<int>(type: "int", nullable: false),
                    MeasurementTimeSpan = table.Column<int>(type: "int", nullable: false),
                    Weak = table.Column<bool>(type: "bit", nullable: false),
                    Poor = table.Column<bool>(type: "bit", nullable: false),
                    Mistuned = table.Column<bool>(type: "bit", nullable: false),
                    GradientCondition = table.Column<bool>(type: "bit", nullable: false),
                    DeviceReadingId = table.Column<int>(type: "int", nullable: true),
                    Position = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MagSensorReading", x => x.Id);
                    table.ForeignKey(
                        name: "FK_MagSensorReading_DevReading_DeviceReadingId",
                        column: x => x.DeviceReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID");
                });

            // Heading, Pitch and Roll are nullable, so a tilt row may record only some of the
            // three angles; Position is still required.
            migrationBuilder.CreateTable(
                name: "TiltSensorReading",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Heading = table.Column<double>(type: "float", nullable: true),
                    Pitch = table.Column<double>(type: "float", nullable: true),
                    Roll = table.Column<double>(type: "float", nullable: true),
                    DeviceReadingId = table.Column<int>(type: "int", nullable: true),
                    Position = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TiltSensorReading", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TiltSensorReading_DevReading_DeviceReadingId",
                        column: x => x.DeviceReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID");
                });

            // SQL Server does not index foreign key columns on its own, so each child table's
            // DeviceReadingId gets an index. It speeds loading the sensor rows of one reading and
            // the reference check made when a DevReading row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AltimeterSensorReading_DeviceReadingId",
                table: "AltimeterSensorReading",
                column: "DeviceReadingId");

            migrationBuilder.CreateIndex(
                name: "IX_DepthSensorReading_DeviceReadingId",
                table: "DepthSensorReading",
                column: "DeviceReadingId");

            // Non-unique index that supports lookups and range scans of readings by time, since
            // the primary key orders rows by ReadingID rather than by time.
            migrationBuilder.CreateIndex(
                name: "IX_DevReading_ReadingTime",
                table: "DevReading",
                column: "ReadingTime");

            migrationBuilder.CreateIndex(
                name: "IX_FluxSensorReading_DeviceReadingId",
                table: "FluxSensorReading",
                column: "DeviceReadingId");

            migrationBuilder.CreateIndex(
                name: "IX_MagSensorReading_DeviceReadingId",
                table: "MagSensorReading",
                column: "DeviceReadingId");

            migrationBuilder.CreateIndex(
                name: "IX_TiltSensorReading_DeviceReadingId",
                table: "TiltSensorReading",
                column: "DeviceReadingId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Children are dropped first because SQL Server refuses to drop a table that a foreign
            // key still references. Dropping each child table also removes its indexes and
            // constraints, so no separate DropIndex or DropForeignKey calls are needed.
            migrationBuilder.DropTable(
                name: "AltimeterSensorReading");

            migrationBuilder.DropTable(
                name: "DepthSensorReading");

            migrationBuilder.DropTable(
                name: "FluxSensorReading");

            migrationBuilder.DropTable(
                name: "MagSensorReading");

            migrationBuilder.DropTable(
                name: "TiltSensorReading");

            // DevReading goes last, once no foreign key points at it. Rolling back deletes every
            // row stored in these six tables.
            migrationBuilder.DropTable(
                name: "DevReading");
        }
    }
}
