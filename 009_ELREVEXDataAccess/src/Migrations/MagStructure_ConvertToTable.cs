/*
 * Moves the database from a StructureHistory table, which holds timestamped XML snapshots, to
 * relational tables for frames, slots, structures, nodes, sensors and sensor slot changes. It also
 * renames Position to SlotId in five sensor reading tables, and Down undoes all of it. Up creates
 * tables so that every foreign key's principal table already exists, and Down drops dependents
 * before principals. No rows are carried across: dropping StructureHistory loses its snapshots,
 * and Down recreates it empty. The renamed reading columns keep their values in both directions,
 * and no foreign key links them to Slot.
 */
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
    [DbContext(typeof(BOBDbContext))]
    [Migration("20240110120000_MagStructure_ConvertToTable")]
    public partial class MagStructure_ConvertToTable : Migration
    {
        /// <summary>
        /// Drops StructureHistory, renames each reading table's Position to SlotId and creates the
        /// tables that hold the mag structure (Frame, Slot, Structure, Node, Sensor,
        /// SensorSlotChange): the reverse of Down.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored snapshot with it, and nothing here copies
            // them into the new tables first.
            migrationBuilder.DropTable(
                name: "StructureHistory");

            // RenameColumn only changes the name, so existing Position values stay in place and
            // are read as SlotId from now on.
            migrationBuilder.RenameColumn(
                name: "Position",
                table: "TiltSensorReading",
                newName: "SlotId");

            migrationBuilder.RenameColumn(
                name: "Position",
                table: "MagSensorReading",
                newName: "SlotId");

            migrationBuilder.RenameColumn(
                name: "Position",
                table: "FluxSensorReading",
                newName: "SlotId");

            migrationBuilder.RenameColumn(
                name: "Position",
                table: "DepthSensorReading",
                newName: "SlotId");

            migrationBuilder.RenameColumn(
                name: "Position",
                table: "AltimeterSensorReading",
                newName: "SlotId");

            // Frame comes first because Slot and Structure both hold foreign keys to it.
            migrationBuilder.CreateTable(
                name: "Frame",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PresetId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Id is an identity column seeded at 1 with step 1, so the first frame gets 1
                    // and the next gets 2. PresetId is required but has no foreign key here.
                    table.PrimaryKey("PK_Frame", x => x.Id);
                });

            // Unlike Frame, Slot.Id has no identity annotation, so every insert must supply its
            // own Id.
            migrationBuilder.CreateTable(
                name: "Slot",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    FrameId = table.Column<int>(type: "int", nullable: true),
                    IsUsed = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ShortName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Offset_X = table.Column<double>(type: "float", nullable: true),
                    Offset_Y = table.Column<double>(type: "float", nullable: true),
                    Offset_Z = table.Column<double>(type: "float", nullable: true)
                },
                constraints: table =>
                {
                    // FrameId is nullable, so a slot can exist without a frame.
                    table.PrimaryKey("PK_Slot", x => x.Id);
                    // No onDelete is given, so the action is NoAction. Deleting a Frame that a
                    // Slot still references fails in the database instead of cascading or nulling.
                    table.ForeignKey(
                        name: "FK_Slot_Frame_FrameId",
                        column: x => x.FrameId,
                        principalTable: "Frame",
                        principalColumn: "Id");
                });

            // The Vehicle_ columns are all nullable, so a structure can have no vehicle data at
            // all.
            migrationBuilder.CreateTable(
                name: "Structure",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FrameId = table.Column<int>(type: "int", nullable: true),
                    AllowAutomaticCommands = table.Column<bool>(type: "bit", nullable: false),
                    ConnectionCount = table.Column<int>(type: "int", nullable: false),
                    DefaultLayback = table.Column<double>(type: "float", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GpsImageSource = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ImageSource = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsGradiometer = table.Column<bool>(type: "bit", nullable: false),
                    MagType = table.Column<int>(type: "int", nullable: false),
                    Modified = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SampleRates = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Vehicle_Id = table.Column<int>(type: "int", nullable: true),
                    Vehicle_IsAutonomous = table.Column<bool>(type: "bit", nullable: true),
                    Vehicle_Name = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Like Frame, Structure.Id is an identity column, so the database assigns it.
                    table.PrimaryKey("PK_Structure", x => x.Id);
                    // This is a NoAction foreign key like the one on Slot. A frame referenced by
                    // any structure cannot be deleted until those rows are changed or removed.
                    table.ForeignKey(
                        name: "FK_Structure_Frame_FrameId",
                        column: x => x.FrameId,
                        principalTable: "Frame",
                        principalColumn: "Id");
                });

            // Node is created after Slot and Structure because it references both. Its Id has no
            // identity, so callers must supply it.
            migrationBuilder.CreateTable(
                name: "Node",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    NodeSlotId = table.Column<int>(type: "int", nullable: true),
                    IsMaster = table.Column<bool>(type: "bit", nullable: false),
                    IsOnline = table.Column<bool>(type: "bit", nullable: false),
                    MagStructureId = table.Column<int>(type: "int", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Both foreign keys are nullable, so a node can exist without a slot or a
                    // structure.
                    table.PrimaryKey("PK_Node", x => x.Id);
                    // The unique filtered index IX_Node_NodeSlotId, created below, makes this
                    // effectively one-to-one.
                    table.ForeignKey(
                        name: "FK_Node_Slot_NodeSlotId",
                        column: x => x.NodeSlotId,
                        principalTable: "Slot",
                        principalColumn: "Id");
                    // The column is named MagStructureId but points at Structure.Id. Deleting a
                    // structure that still has nodes fails under NoAction.
                    table.ForeignKey(
                        name: "FK_Node_Structure_MagStructureId",
                        column: x => x.MagStructureId,
                        principalTable: "Structure",
                        principalColumn: "Id");
                });

            // Sensor must exist before SensorSlotChange, which references it.
            migrationBuilder.CreateTable(
                name: "Sensor",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NodeId = table.Column<int>(type: "int", nullable: true),
                    IsEnabled = table.Column<bool>(type: "bit", nullable: false),
                    Modified = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Modified gets the server's UTC time only when an insert leaves the column
                    // out.
                    table.PrimaryKey("PK_Sensor", x => x.Id);
                    // NodeId is nullable, so a sensor can be unattached. A node with sensors
                    // cannot be deleted while they reference it.
                    table.ForeignKey(
                        name: "FK_Sensor_Node_NodeId",
                        column: x => x.NodeId,
                        principalTable: "Node",
                        principalColumn: "Id");
                });

            // Each row records a sensor, node and slot together with the sensor's enabled flag.
            // Created defaults to the server's UTC time when omitted.
            migrationBuilder.CreateTable(
                name: "SensorSlotChange",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NodeId = table.Column<int>(type: "int", nullable: true),
                    SensorId = table.Column<int>(type: "int", nullable: true),
                    SlotId = table.Column<int>(type: "int", nullable: true),
                    Created = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "(getutcdate())"),
                    SensorIsEnabled = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // All three foreign keys are nullable, so a row may name any subset of sensor,
                    // node and slot.
                    table.PrimaryKey("PK_SensorSlotChange", x => x.Id);
                    // Rows here block deletion of the node they reference, because the action is
                    // NoAction.
                    table.ForeignKey(
                        name: "FK_SensorSlotChange_Node_NodeId",
                        column: x => x.NodeId,
                        principalTable: "Node",
                        principalColumn: "Id");
                    // Sensors referenced here cannot be deleted while these rows remain.
                    table.ForeignKey(
                        name: "FK_SensorSlotChange_Sensor_SensorId",
                        column: x => x.SensorId,
                        principalTable: "Sensor",
                        principalColumn: "Id");
                    // Slots referenced here cannot be deleted while these rows remain.
                    table.ForeignKey(
                        name: "FK_SensorSlotChange_Slot_SlotId",
                        column: x => x.SlotId,
                        principalTable: "Slot",
                        principalColumn: "Id");
                });

            // This is a plain non-unique index, so many nodes can share one structure.
            migrationBuilder.CreateIndex(
                name: "IX_Node_MagStructureId",
                table: "Node",
                column: "MagStructureId");

            // Unique on NodeSlotId, but only for non-null values. Two nodes cannot share slot 5,
            // yet any number of nodes can have no slot.
            migrationBuilder.CreateIndex(
                name: "IX_Node_NodeSlotId",
                table: "Node",
                column: "NodeSlotId",
                unique: true,
                filter: "[NodeSlotId] IS NOT NULL");

            // Like the other non-unique indexes on foreign key columns, this speeds lookups and
            // joins from the principal side.
            migrationBuilder.CreateIndex(
                name: "IX_Sensor_NodeId",
                table: "Sensor",
                column: "NodeId");

            migrationBuilder.CreateIndex(
                name: "IX_SensorSlotChange_NodeId",
                table: "SensorSlotChange",
                column: "NodeId");

            migrationBuilder.CreateIndex(
                name: "IX_SensorSlotChange_SensorId",
                table: "SensorSlotChange",
                column: "SensorId");

            migrationBuilder.CreateIndex(
                name: "IX_SensorSlotChange_SlotId",
                table: "SensorSlotChange",
                column: "SlotId");

            migrationBuilder.CreateIndex(
                name: "IX_Slot_FrameId",
                table: "Slot",
                column: "FrameId");

            // This is the last index. Nothing in Up inserts data, so every new table starts empty.
            migrationBuilder.CreateIndex(
                name: "IX_Structure_FrameId",
                table: "Structure",
                column: "FrameId");
        }

        /// <summary>
        /// Reverses Up in the opposite order. All six new tables are dropped before the columns are
        /// renamed back and StructureHistory is recreated. Their rows are discarded.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SensorSlotChange goes first because it references Sensor, Node and Slot. Dropping
            // any of those earlier would fail while its foreign keys still exist.
            migrationBuilder.DropTable(
                name: "SensorSlotChange");

            // Sensor references Node, so it must go before Node.
            migrationBuilder.DropTable(
                name: "Sensor");

            // Node references Slot and Structure, so it is dropped before both.
            migrationBuilder.DropTable(
                name: "Node");

            migrationBuilder.DropTable(
                name: "Slot");

            // Once Node is gone, nothing references Structure.
            migrationBuilder.DropTable(
                name: "Structure");

            // Frame goes last because Slot and Structure both referenced it.
            migrationBuilder.DropTable(
                name: "Frame");

            // The values stay in place and are read as Position again.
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

            // The table comes back with its original shape but no rows. Xml uses SQL Server's xml
            // type, and Timestamp defaults to the server's UTC time.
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
                    // Id is an identity column again, so recreated snapshot ids restart at 1.
                    table.PrimaryKey("PK_StructureHistory", x => x.Id);
                });
        }
    }
}
