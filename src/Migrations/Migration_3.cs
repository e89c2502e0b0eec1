/*
 * Adds the VoterAccessLogs table of per-voter latitude and longitude readings, and Down removes it
 * again along with every logged row.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Welritec.SCMS.Apps.Migrations
{
    public partial class Migration_3 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "VoterAccessLogs",
                columns: table => new
                {
                    Voter_Id = table.Column<long>(nullable: false),
                    TimeStamp = table.Column<long>(nullable: false),
                    Lat = table.Column<double>(nullable: false),
                    Long_ = table.Column<double>(nullable: false)
                },
                constraints: table =>
                {
                    // The key pairs Voter_Id with TimeStamp, so one voter may have many rows, but
                    // a second row with the same voter and timestamp is rejected.
                    table.PrimaryKey("PK_VoterAccessLogs", x => new { x.Voter_Id, x.TimeStamp });
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "VoterAccessLogs");
        }
    }
}
