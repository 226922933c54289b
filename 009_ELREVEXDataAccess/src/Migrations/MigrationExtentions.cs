/*
 * Extension a migration calls to give five tables primary keys, replacing the Markers number
 * column and adding identity key columns to Markers and Survey first.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ELREVEX.DataAccess.Migrations
{
    public static partial class MigrationExtentions
    {
        public static void UpdateSchemaTables(this MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddPrimaryKey("PK_MarkerGroup", "MarkerGroup", "MarkerGroupID");

            migrationBuilder.DropColumn("MarkerNumber", "Markers");
            // Identity seed 1, step 1, numbers rows 1, 2, 3; the column must exist before the key
            // below uses it.
            migrationBuilder.AddColumn<int>("MarkerId", "Markers", defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");
            migrationBuilder.AddPrimaryKey("PK_Markers", "Markers", "MarkerId");

            migrationBuilder.AddColumn<int>("Id", "Survey", defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");
            migrationBuilder.AddPrimaryKey("PK_Survey", "Survey", "Id");

            // The key is a timestamp, so rows sharing a change time make this step fail.
            migrationBuilder.AddPrimaryKey("PK_MagStatus", "MagStatus", "StatusChangeTime");

            migrationBuilder.AddPrimaryKey("PK_GPS", "GPS", "GPSID");
        }
    }
}
