using ELREVEX.DataAccess.EFCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    [DbContext(typeof(BOBDbContext))]
    [Migration("20211123130931_Initialize")]
    public partial class Initialize : Migration
    {
    }
}
