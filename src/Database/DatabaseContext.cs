/*
 * Defines the EF Core context over a local SQLite file holding voters, block codes and voter
 * access logs. The file path is resolved once in the constructor and used by OnConfiguring.
 */
using Welritec.SCMS.Apps.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welritec.SCMS.Apps.Database
{
    public class DatabaseContext : DbContext
    {
        public DbSet<VoterInfo> Voters { get; set; }  //Voters dbcontext for database connection
        public DbSet<BlockCode> BlockCodes { get; set; } //blockcode dbcontext for database connection
        public DbSet<VoterAccessLog> VoterAccessLogs { get; set; }
        public string DbPath { get; set; }

        public DatabaseContext()
        {
            // Needs an IFileHelper registered with Xamarin.Forms DependencyService; without one,
            // Get returns null and construction throws.
            DbPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("VotersInfo.db");

        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Filename={DbPath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Voter_Id plus TimeStamp form the key, so two entries for one voter with the same
            // timestamp conflict.
            modelBuilder
                .Entity<VoterAccessLog>()
                .HasKey(x => new { x.Voter_Id, x.TimeStamp });

            base.OnModelCreating(modelBuilder);
        }

        private async Task<int> SaveChangesAsync()
        {
            try
            {
                return await base.SaveChangesAsync();
            }
            catch (Exception)
            {
                return -1;
            }

        }
    }
}
