using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    /// <inheritdoc />
    public partial class MagStructure_ConvertToTable : Migration
    {
    }
}
