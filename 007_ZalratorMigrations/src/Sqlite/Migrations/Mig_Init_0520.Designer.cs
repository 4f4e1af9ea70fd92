using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Zalrator.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Zalrator.Data.LocalDbContext))]
    [Migration("20260520131359_Mig_Init_0520")]
    public partial class Mig_Init_0520 : Migration
    {
    }
}
