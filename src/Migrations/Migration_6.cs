/*
 * Adds a double DownloadPercentage_ column to BlockCodes, filled with 0.0 for existing rows; Down
 * drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Welritec.SCMS.Apps.Migrations
{
    public partial class Migration_6 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The byte DownloadPercentage column stays in the model beside this one, so both exist
            // after Up.
            migrationBuilder.AddColumn<double>(
                name: "DownloadPercentage_",
                table: "BlockCodes",
                nullable: false,
                defaultValue: 0.0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DownloadPercentage_",
                table: "BlockCodes");
        }
    }
}
