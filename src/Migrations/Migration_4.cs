/*
 * Adds two byte flag columns, IsVisible and SiblingsDownloaded, to BlockCodes, and Down drops the
 * same two columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Welritec.SCMS.Apps.Migrations
{
    public partial class Migration_4 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-null, so the default of 0 fills every row already in the table
            // when the column is added.
            migrationBuilder.AddColumn<byte>(
                name: "IsVisible",
                table: "BlockCodes",
                nullable: false,
                defaultValue: (byte)0);

            migrationBuilder.AddColumn<byte>(
                name: "SiblingsDownloaded",
                table: "BlockCodes",
                nullable: false,
                defaultValue: (byte)0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsVisible",
                table: "BlockCodes");

            // Dropping discards the stored values; running Up again brings the column back at 0.
            migrationBuilder.DropColumn(
                name: "SiblingsDownloaded",
                table: "BlockCodes");
        }
    }
}
