/*
 * Defines a schema migration for BOBDbContext. Up first removes the MagStatus and LaybackChange
 * primary keys. It then adds columns, gives LaybackChange a new Guid key, and creates the Layback,
 * Series and SeriesValue tables with their indexes and foreign keys. Down undoes these steps in an
 * order that respects the dependencies between them. The steps run in sequence, so each one relies
 * on the schema left by the steps before it.
 */
using System;
using ELREVEX.DataAccess.EFCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    [DbContext(typeof(BOBDbContext))]
    [Migration("20240401120000_Schema_AddSeriesAndLayback")]
    public partial class Schema_AddSeriesAndLayback : Migration
    {
        /// <summary>
        /// Creates what the model queries and no earlier migration made: the Series, SeriesValue
        /// and Layback tables, GeoImage's link to Series, the new Markers and VectorMagStatus
        /// columns, LaybackChange keyed by Id, and MagStatus without a key, as the model maps it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The model maps MagStatus as keyless, with a nullable StatusChangeTime.
            // DatabaseUpgrader adds MagStatus's key unnamed, so on an upgraded survey SQL Server has
            // named it; that key is dropped here, as the guarded drop below only finds PK_MagStatus.
            migrationBuilder.Sql(@"
DECLARE @magStatusKey sysname = (SELECT name FROM sys.key_constraints WHERE type = 'PK' AND parent_object_id = OBJECT_ID('MagStatus'));
IF @magStatusKey IS NOT NULL AND @magStatusKey <> 'PK_MagStatus'
BEGIN
    DECLARE @dropMagStatusKey nvarchar(max) = N'ALTER TABLE [MagStatus] DROP CONSTRAINT ' + QUOTENAME(@magStatusKey);
    EXEC(@dropMagStatusKey);
END;");

            // This must come before the column change below, because SQL Server will not make a
            // primary key column nullable.
            migrationBuilder.DropPrimaryKey(
                name: "PK_MagStatus",
                table: "MagStatus");

            // Only the nullability changes. The datetime type stays the same, so existing values
            // are untouched.
            migrationBuilder.AlterColumn<DateTime>(
                name: "StatusChangeTime",
                table: "MagStatus",
                type: "datetime",
                nullable: true,
                oldClrType: typeof(DateTime),
                oldType: "datetime");

            // The old key has to be dropped before the new Id column can become the key further
            // down, because a table can hold only one primary key.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LaybackChange",
                table: "LaybackChange");

            // Both Markers columns are nullable, so existing rows get NULL and need no default.
            migrationBuilder.AddColumn<Guid>(
                name: "MarkedItemId",
                table: "Markers",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "SnapToPath",
                table: "Markers",
                type: "bit",
                nullable: true);

            // The tilt columns are nullable floats, so rows written before this migration hold
            // NULL in both.
            migrationBuilder.AddColumn<double>(
                name: "TiltX",
                table: "VectorMagStatus",
                type: "float",
                nullable: true);

            migrationBuilder.AddColumn<double>(
                name: "TiltY",
                table: "VectorMagStatus",
                type: "float",
                nullable: true);

            // newid() gives each existing row its own Id, so the new key below finds unique values.
            migrationBuilder.AddColumn<Guid>(
                name: "Id",
                table: "LaybackChange",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "(newid())");

            // The column is nullable, so existing images stay unlinked. Its index and foreign key
            // are added only after the Series table exists.
            migrationBuilder.AddColumn<int>(
                name: "SeriesId",
                table: "GeoImage",
                type: "int",
                nullable: true);

            // This relies on the newid() default above having given every existing row its own Id.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LaybackChange",
                table: "LaybackChange",
                column: "Id");

            // Id has no database default, so each insert must supply the Guid. Created falls back
            // to the UTC time of the insert.
            migrationBuilder.CreateTable(
                name: "Layback",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ChangeTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Distance = table.Column<double>(type: "float", nullable: false),
                    Offset = table.Column<double>(type: "float", nullable: false),
                    Created = table.Column<DateTime>(type: "datetime2", nullable: true, defaultValueSql: "(getutcdate())"),
                    Modified = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Deleted = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Applied = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Layback", x => x.Id);
                });

            // SQL Server assigns Id as an identity that starts at 1 and steps by 1. Both
            // timestamps default to the UTC time of the insert, and the three colours are stored
            // as bigint.
            migrationBuilder.CreateTable(
                name: "Series",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Modified = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    Created = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UniqueName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PropertyName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Derivation = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Offset_X = table.Column<double>(type: "float", nullable: true),
                    Offset_Y = table.Column<double>(type: "float", nullable: true),
                    Offset_Z = table.Column<double>(type: "float", nullable: true),
                    SensorType = table.Column<int>(type: "int", nullable: false),
                    SlotId = table.Column<int>(type: "int", nullable: false),
                    Units = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsCorrected = table.Column<bool>(type: "bit", nullable: false),
                    FormatString = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsSelected = table.Column<bool>(type: "bit", nullable: false),
                    HighlightThickness = table.Column<double>(type: "float", nullable: false),
                    IsHighlighted = table.Column<bool>(type: "bit", nullable: false),
                    FullScale = table.Column<double>(type: "float", nullable: false),
                    ScaleY = table.Column<double>(type: "float", nullable: false),
                    ShiftY = table.Column<double>(type: "float", nullable: false),
                    DefaultFullScaleY = table.Column<double>(type: "float", nullable: false),
                    DefaultShiftY = table.Column<double>(type: "float", nullable: false),
                    IsVisible = table.Column<bool>(type: "bit", nullable: false),
                    IsInverted = table.Column<bool>(type: "bit", nullable: false),
                    IsWrapped = table.Column<bool>(type: "bit", nullable: false),
                    IsFilled = table.Column<bool>(type: "bit", nullable: false),
                    CanShiftY = table.Column<bool>(type: "bit", nullable: false),
                    IsDerived = table.Column<bool>(type: "bit", nullable: false),
                    PenColor = table.Column<long>(type: "bigint", nullable: false),
                    FillColor = table.Column<long>(type: "bigint", nullable: false),
                    HighlightColor = table.Column<long>(type: "bigint", nullable: false),
                    PenThickness = table.Column<double>(type: "float", nullable: false),
                    PenDashStyle = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Series", x => x.Id);
                });

            // This table is created after Series, and it needs DevReading to exist, because its
            // two foreign keys point at those tables.
            migrationBuilder.CreateTable(
                name: "SeriesValue",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DevReadingId = table.Column<int>(type: "int", nullable: false),
                    SeriesId = table.Column<int>(type: "int", nullable: false),
                    Value = table.Column<double>(type: "float", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SeriesValue", x => x.Id);
                    // Cascade means deleting a DevReading row also deletes its series values.
                    table.ForeignKey(
                        name: "FK_SeriesValue_DevReading_DevReadingId",
                        column: x => x.DevReadingId,
                        principalTable: "DevReading",
                        principalColumn: "ReadingID",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade means deleting a Series also deletes all of its values.
                    table.ForeignKey(
                        name: "FK_SeriesValue_Series_SeriesId",
                        column: x => x.SeriesId,
                        principalTable: "Series",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets an index, so joins and cascading deletes can find
            // dependent rows without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_GeoImage_SeriesId",
                table: "GeoImage",
                column: "SeriesId");

            migrationBuilder.CreateIndex(
                name: "IX_SeriesValue_DevReadingId",
                table: "SeriesValue",
                column: "DevReadingId");

            migrationBuilder.CreateIndex(
                name: "IX_SeriesValue_SeriesId",
                table: "SeriesValue",
                column: "SeriesId");

            // This is added last, once Series exists. Cascade means deleting a Series also deletes
            // the GeoImage rows linked to it. Images with a NULL SeriesId are not affected.
            migrationBuilder.AddForeignKey(
                name: "FK_GeoImage_Series_SeriesId",
                table: "GeoImage",
                column: "SeriesId",
                principalTable: "Series",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// The reverse of Up. The dropped tables' rows are lost, and putting back the MagStatus
        /// and LaybackChange keys fails if rows share a StatusChangeTime or a ChangeTime.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, because SQL Server will not drop Series while GeoImage
            // still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_GeoImage_Series_SeriesId",
                table: "GeoImage");

            // Layback has no foreign keys, so its place in this order does not matter.
            migrationBuilder.DropTable(
                name: "Layback");

            // SeriesValue is dropped before Series because its foreign key points at Series.
            migrationBuilder.DropTable(
                name: "SeriesValue");

            migrationBuilder.DropTable(
                name: "Series");

            // The key must be dropped before its Id column can be removed.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LaybackChange",
                table: "LaybackChange");

            // The index must be dropped before the SeriesId column can be removed.
            migrationBuilder.DropIndex(
                name: "IX_GeoImage_SeriesId",
                table: "GeoImage");

            migrationBuilder.DropColumn(
                name: "MarkedItemId",
                table: "Markers");

            migrationBuilder.DropColumn(
                name: "SnapToPath",
                table: "Markers");

            migrationBuilder.DropColumn(
                name: "TiltX",
                table: "VectorMagStatus");

            migrationBuilder.DropColumn(
                name: "TiltY",
                table: "VectorMagStatus");

            // The Guids in this column are lost. Running Up again gives each row a new one.
            migrationBuilder.DropColumn(
                name: "Id",
                table: "LaybackChange");

            migrationBuilder.DropColumn(
                name: "SeriesId",
                table: "GeoImage");

            // ChangeTime becomes the key again. Up never changed its values.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LaybackChange",
                table: "LaybackChange",
                column: "ChangeTime");

            // This must come before the key below, because a key column cannot be nullable. Any
            // row with a NULL StatusChangeTime, which Up allows, makes this step fail.
            migrationBuilder.AlterColumn<DateTime>(
                name: "StatusChangeTime",
                table: "MagStatus",
                type: "datetime",
                nullable: false,
                oldClrType: typeof(DateTime),
                oldType: "datetime",
                oldNullable: true);

            // The key is recreated as PK_MagStatus, even on a survey whose key Up found under a
            // name chosen by the server.
            migrationBuilder.AddPrimaryKey(
                name: "PK_MagStatus",
                table: "MagStatus",
                column: "StatusChangeTime");
        }
    }
}
