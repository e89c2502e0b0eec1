/*
 * Creates the first schema: a BlockCodes table with each block's code, UC, up and down sync
 * statuses and times, and a Voters table of roll entries tied to a block by BId. Database.Migrate
 * applies it once and records it in EF Core's history table, so it does not run again on that
 * database. Down drops both tables.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Welritec.SCMS.Apps.Database;

namespace Welritec.SCMS.Apps.Migrations
{
    /// <summary>
    /// Creates Voters and BlockCodes with the columns that Migration_3 builds on.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20181001000000_Migration_1")]
    public partial class Migration_1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // BId autoincrements, so SQLite picks the key only when an insert leaves it unset; an
            // insert that sets BId keeps it. The statuses are bytes and the sync times are longs.
            migrationBuilder.CreateTable(
                name: "BlockCodes",
                columns: table => new
                {
                    BId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(nullable: true),
                    DownStatus = table.Column<byte>(nullable: false),
                    DownSyncTime = table.Column<long>(nullable: false),
                    JobStartedAt = table.Column<long>(nullable: false),
                    UC = table.Column<string>(nullable: true),
                    UpStatus = table.Column<byte>(nullable: false),
                    UpSyncTime = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BlockCodes", x => x.BId);
                });

            // Id is a long because a 13-digit CNIC such as 1234512345671 exceeds the int maximum
            // of 2147483647. Name, FName and Adrress are blobs, matching VoterInfo's byte arrays.
            // G stores the Gender enum as an int, and PA and PAL store their enums as bytes. BId
            // refers to BlockCodes.BId by value only; no foreign key is declared, so either table
            // can change without the other.
            migrationBuilder.CreateTable(
                name: "Voters",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Adrress = table.Column<byte[]>(nullable: true),
                    Age = table.Column<string>(nullable: true),
                    Area = table.Column<string>(nullable: true),
                    BCode = table.Column<string>(nullable: true),
                    BId = table.Column<int>(nullable: false),
                    FName = table.Column<byte[]>(nullable: true),
                    G = table.Column<int>(nullable: false),
                    GNo = table.Column<string>(nullable: true),
                    NA = table.Column<string>(nullable: true),
                    Name = table.Column<byte[]>(nullable: true),
                    P = table.Column<string>(nullable: true),
                    PA = table.Column<byte>(nullable: false),
                    PAL = table.Column<byte>(nullable: false),
                    PP = table.Column<string>(nullable: true),
                    PS = table.Column<string>(nullable: true),
                    RTS = table.Column<long>(nullable: false),
                    RV = table.Column<byte>(nullable: false),
                    SNo = table.Column<string>(nullable: true),
                    TS = table.Column<long>(nullable: false),
                    UB = table.Column<string>(nullable: true),
                    UC = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Voters", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No foreign keys link the two tables, so the drop order does not matter.
            migrationBuilder.DropTable(name: "BlockCodes");
            migrationBuilder.DropTable(name: "Voters");
        }
    }
}
