/*
 * Adds a byte retry counter to Voters and a byte progress value to BlockCodes, each non-null with
 * 0 for existing rows; Down drops both.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Welritec.SCMS.Apps.Migrations
{
    public partial class Migration_5 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // As a byte, DownloadTries can hold only 0 to 255.
            migrationBuilder.AddColumn<byte>(
                name: "DownloadTries",
                table: "Voters",
                nullable: false,
                defaultValue: (byte)0);

            migrationBuilder.AddColumn<byte>(
                name: "DownloadPercentage",
                table: "BlockCodes",
                nullable: false,
                defaultValue: (byte)0);
        }

        /// <summary>
        /// The two columns live in separate tables, so the order of these drops has no effect.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DownloadTries",
                table: "Voters");

            migrationBuilder.DropColumn(
                name: "DownloadPercentage",
                table: "BlockCodes");
        }
    }
}
