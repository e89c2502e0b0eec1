using Welritec.SCMS.Apps.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Welritec.SCMS.Apps.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20190703090828_Migration_5")]
    partial class Migration_5
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024");

            modelBuilder.Entity("Welritec.SCMS.Apps.Database.VoterAccessLog", b =>
                {
                    b.Property<long>("Voter_Id");

                    b.Property<long>("TimeStamp");

                    b.Property<double>("Lat");

                    b.Property<double>("Long_");

                    b.HasKey("Voter_Id", "TimeStamp");

                    b.ToTable("VoterAccessLogs");
                });

            modelBuilder.Entity("Welritec.SCMS.Apps.Model.BlockCode", b =>
                {
                    b.Property<int>("BId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code");

                    b.Property<byte>("DownStatus");

                    b.Property<long>("DownSyncTime");

                    b.Property<byte>("DownloadPercentage");

                    b.Property<byte>("IsVisible");

                    b.Property<long>("JobStartedAt");

                    b.Property<byte>("SiblingsDownloaded");

                    b.Property<string>("UC");

                    b.Property<byte>("UpStatus");

                    b.Property<long>("UpSyncTime");

                    b.HasKey("BId");

                    b.ToTable("BlockCodes");
                });

            modelBuilder.Entity("Welritec.SCMS.Apps.Model.VoterInfo", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<byte[]>("Adrress");

                    b.Property<string>("Age");

                    b.Property<string>("Area");

                    b.Property<string>("BCode");

                    b.Property<int>("BId");

                    b.Property<byte>("DownloadTries");

                    b.Property<byte[]>("FName");

                    b.Property<int>("G");

                    b.Property<string>("GNo");

                    b.Property<string>("NA");

                    b.Property<byte[]>("Name");

                    b.Property<string>("P");

                    b.Property<byte>("PA");

                    b.Property<byte>("PAL");

                    b.Property<string>("PP");

                    b.Property<string>("PS");

                    b.Property<long>("RTS");

                    b.Property<byte>("RV");

                    b.Property<string>("SNo");

                    b.Property<long>("TS");

                    b.Property<string>("UB");

                    b.Property<string>("UC");

                    b.HasKey("Id");

                    b.ToTable("Voters");
                });
#pragma warning restore 612, 618
        }
    }
}
