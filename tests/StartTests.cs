/*
 * After a restart while signed out, the first page must be LoginPage and the log must name it. The
 * app database must also hold exactly the migrated tables and a history of five migrations.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.View;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        [Fact]
        public void StartMigratesTheDatabaseAndShowsLoginWhenSignedOut()
        {
            var mark = PhoneFixture.Mark;
            var page = PhoneFixture.Restart();

            Assert.IsType<LoginPage>(page);
            Assert.Contains("[page] LoginPage", PhoneFixture.Output(mark));
            using (var db = new SqliteConnection($"Data Source={Path.Combine(FileSystem.AppDataDirectory, "VotersInfo.db")}"))
            {
                db.Open();
                var tables = db.CreateCommand();
                // group_concat over a name-ordered subquery yields one comma-joined string to
                // compare, and tables starting with sqlite are left out so only migrated tables
                // count.
                tables.CommandText = "select group_concat(name) from (select name from sqlite_master where type = 'table' and name not like 'sqlite%' order by name)";
                Assert.Equal("BlockCodes,VoterAccessLogs,Voters,__EFMigrationsHistory", tables.ExecuteScalar());
                var migrations = db.CreateCommand();
                migrations.CommandText = "select count(*) from __EFMigrationsHistory";
                Assert.Equal(5L, migrations.ExecuteScalar());
            }
        }
    }
}
