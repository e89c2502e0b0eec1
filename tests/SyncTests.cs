/*
 * Exercises background sync end to end against the fixture's server, then checks repository rules
 * on throwaway databases. End-to-end tests sign in and seed work by search, marking or direct
 * inserts. They then poll the app database, the server and the captured output with WaitFor until
 * background work shows its effect. The last four tests use Isolated, so they never touch the
 * fixture's database.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.Services;
using Welritec.SCMS.Apps.View;
using Welritec.SCMS.Apps.ViewModel;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class SyncTests
    {
        /// <summary>
        /// Wait allowance for steps that need several rounds of background work; single-step waits
        /// use 30.
        /// </summary>
        const int Idle = 150;

        /// <summary>
        /// True only when every listed block has finished downloading and those blocks hold exactly
        /// 10 voters between them. Every stored voter, not just those in these blocks, must also
        /// have a non-empty Name.
        /// </summary>
        static bool BlocksComplete(params int[] ids)
        {
            using (var db = Database())
                return ids.All(id => db.BlockCodes.Any(b => b.BId == id && b.DownStatus == JobStatus.Completed))
                    && db.Voters.Count(v => ids.Contains(v.BId)) == 10
                    && db.Voters.All(v => v.Name != null && v.Name.Length > 0);
        }

        [Fact]
        public void BackgroundSyncBringsTheBlocksAndSendsTheMarksAndAccessLogs()
        {
            var drawer = SignIn("03001110007");
            var mark = Mark;
            // The search and the mark on its first result give the job a marked voter and an
            // access log to send.
            var result = SearchTests.Result(SearchTests.Search(drawer, "3520100000031"));
            result.PartyAffiliationProCommand.Execute(result.VoterList[0]);
            SyncJob.Sync();

            WaitFor(() => BlocksComplete(101, 102, 103), Idle, "blocks, siblings and images");
            WaitFor(() => VoterApiHelper.MyMarkedVoters().Result.Result.Any(v => v.Id == 3520100000031), Idle, "up-sync");
            // AsNoTracking makes each poll read the row again; a tracked query would keep handing
            // back the first loaded values.
            using (var db = Database())
                WaitFor(() => db.BlockCodes.AsNoTracking().Single(b => b.BId == 102).UpStatus == JobStatus.Completed, Idle, "up status");
            WaitFor(() => Output(mark).Contains("[access] voter 3520100000031"), Idle, "access log");
            using (var db = Database())
                WaitFor(() => !db.VoterAccessLogs.AsNoTracking().Any(), Idle, "access log deleted");
        }

        [Fact]
        public void OfflineDataListsTheBlocksUntilDownloadedAndTheSyncButtonQueuesThem()
        {
            var drawer = SignIn("03001110008");
            SearchTests.Result(SearchTests.Search(drawer, "3520100000051"));
            var page = MarkedVotersTests.Open(drawer, 3);
            var offline = (OfflineDataViewModel)page.BindingContext;

            WaitFor(() => new[] { 101, 102, 103 }.All(id => offline.Blocks.Any(b => b.Id == id && b.DownloadPercentage == 100)), Idle, "100%");
            // The smallest JobStartedAt rises only once every block has a later start time, so the
            // wait proves all blocks were requeued, not just one.
            long Started() { using (var db = Database()) return db.BlockCodes.Min(b => b.JobStartedAt); }
            var before = Started();
            Find<Button>(page, "btnSync").SendClicked();
            WaitFor(() => Started() > before, 30, "queued again");
        }

        [Fact]
        public void UnauthorizedSyncLogsOut()
        {
            var drawer = SignIn("03001110009");
            SearchTests.Result(SearchTests.Search(drawer, "3520100000061"));
            using (var db = Database())
                db.Database.ExecuteSqlRaw("delete from VoterAccessLogs");
            // A random token is unknown to the server, so the sync gets an unauthorized answer;
            // the app must then show LoginPage and clear the local voters.
            Settings.Token = Guid.NewGuid().ToString();
            SyncJob.Sync();

            WaitFor(() => Application.Current.MainPage is LoginPage, 30, "logout");
            using (var db = Database())
                Assert.False(db.Voters.Any());
        }

        [Fact]
        public void AVoterWithoutImagesOnTheServerHoldsBackNoOtherBlock()
        {
            SignIn("03001110012");
            using (var db = Database())
            {
                // Both voters start without a Name; the test treats 3520100000099 in block 101 as
                // the one whose images the server lacks.
                db.Voters.AddRange(new VoterInfo { Id = 3520100000099, BId = 101, GNo = "1" }, new VoterInfo { Id = 3520100000031, BId = 102, GNo = "3" });
                db.SaveChanges();
                WaitFor(() => db.Voters.AsNoTracking().Single(v => v.Id == 3520100000031).Name?.Length > 0, Idle, "images of block 102");
                // Once block 102 is done, two more seconds may add at most one retry:
                // DownloadTries of 1 or 2 passes, 3 or more means immediate repeats.
                Thread.Sleep(2000);
                Assert.InRange(db.Voters.AsNoTracking().Single(v => v.Id == 3520100000099).DownloadTries, 1, 2);
            }
        }

        [Fact]
        public void FailedImageAndAccessLogCallsAreNotRepeatedAtOnce()
        {
            SignIn("03001110013");
            var calls = new ConcurrentQueue<string>();
            // A local server that fails every call: POST requests are aborted, anything else
            // answers 500, and each path is queued so calls can be counted.
            var failing = WebApplication.Create();
            // Port 0 lets the system pick a free port; the first URL read after StartAsync becomes
            // the app's server address.
            failing.Urls.Add("http://127.0.0.1:0");
            failing.Run(context =>
            {
                calls.Enqueue(context.Request.Path);
                if (HttpMethods.IsPost(context.Request.Method))
                    context.Abort();
                else
                    context.Response.StatusCode = 500;
                return Task.CompletedTask;
            });
            failing.StartAsync().Wait();
            // The real address is restored in finally, so later tests reach the real server even
            // when an assertion fails.
            var server = Constant.ServerAddress;
            try
            {
                Constant.ServerAddress = failing.Urls.First() + "/";
                using (var db = Database())
                {
                    db.Voters.Add(new VoterInfo { Id = 3520100000031, BId = 102, GNo = "3" });
                    db.VoterAccessLogs.Add(new VoterAccessLog { Voter_Id = 3520100000031 });
                    db.SaveChanges();
                }
                WaitFor(() => calls.Contains("/api/v4/voters/images") && calls.Contains("/api/accesslogs"), Idle, "both calls");
                // Each endpoint may see its first call and at most one repeat in these two
                // seconds; more would mean failures are retried without delay.
                Thread.Sleep(2000);
                Assert.InRange(calls.Count(p => p == "/api/v4/voters/images"), 1, 2);
                Assert.InRange(calls.Count(p => p == "/api/accesslogs"), 1, 2);
            }
            finally
            {
                Constant.ServerAddress = server;
                failing.StopAsync().Wait();
            }
        }

        static DatabaseContext Isolated()
        {
            // A fresh temp directory per call gives each repository test its own empty database,
            // migrated to the app schema.
            var db = new DatabaseContext { DbPath = Path.Combine(Directory.CreateTempSubdirectory("rules").FullName, "rules.db") };
            db.Database.Migrate();
            return db;
        }

        [Fact]
        public void AddOrUpdateTakesOnlyANewerTimeStampAndKeepsTheLocalMarker()
        {
            using (var db = Isolated())
            {
                var voters = new VotersInfoRepository(db);
                voters.AddOrUpdate(new[] { new VoterInfo { Id = 1, P = "local", TS = 100, UB = "0300" } }.ToList());

                // An incoming record with the same TS is ignored, so P stays local.
                voters.AddOrUpdate(new[] { new VoterInfo { Id = 1, P = "same", TS = 100 } }.ToList());
                Assert.Equal("local", db.Voters.Find(1L).P);
                // With a larger TS, P, PA and TS come from the incoming record, while UB keeps the
                // stored 0300 rather than 0321.
                voters.AddOrUpdate(new[] { new VoterInfo { Id = 1, P = "newer", PA = PartyAffiliations.Pro, TS = 150, UB = "0321" } }.ToList());
                var stored = db.Voters.Find(1L);
                Assert.Equal(("newer", PartyAffiliations.Pro, 150L, "0300"), (stored.P, stored.PA, stored.TS, stored.UB));
            }
        }

        [Fact]
        public void AnyOngoingCountsOnlyAStartedJobWithinTheSyncDelay()
        {
            using (var db = Isolated())
            {
                var blocks = new BlockCodesRepository(db);
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // JobStartedAt is in Unix milliseconds. Block 1 is Started but began 1000 ms
                // before the SyncDelay window, and block 2 is recent but Completed, so neither
                // counts.
                blocks.Add(new BlockCode { BId = 1, UpStatus = JobStatus.Started, JobStartedAt = now - Constant.SyncDelay - 1000 });
                blocks.Add(new BlockCode { BId = 2, DownStatus = JobStatus.Completed, JobStartedAt = now });
                Assert.False(blocks.AnyOngoing());

                blocks.Add(new BlockCode { BId = 3, DownStatus = JobStatus.Started, JobStartedAt = now });
                Assert.True(blocks.AnyOngoing());
            }
        }

        [Fact]
        public void GetCodeGivesTheStoredCodeOfABlock()
        {
            using (var db = Isolated())
            {
                var blocks = new BlockCodesRepository(db);
                blocks.Add(new BlockCode { BId = 5, Code = "105" });
                // Block 5 gives its stored code; block 6 was never added and gives an empty string
                // rather than null.
                Assert.Equal(("105", ""), (blocks.GetCode(5), blocks.GetCode(6)));
            }
        }

        [Fact]
        public void GetForUpSyncGivesTheBlocksProVotersMarkedByAUser()
        {
            using (var db = Isolated())
            {
                new BlockCodesRepository(db).Add(new BlockCode { BId = 7 });
                var voters = new VotersInfoRepository(db);
                Assert.Equal(ApiStatus.SyncUpNoVoter, voters.GetForUpSync(new BlockCode { BId = 7 }).Status);
                voters.AddList(new[] {
                    new VoterInfo { Id = 1, BId = 7, PA = PartyAffiliations.Pro, UB = "0300", P = "0345" },
                    new VoterInfo { Id = 2, BId = 7, PA = PartyAffiliations.Pro },
                    new VoterInfo { Id = 3, BId = 7, PA = PartyAffiliations.Against, UB = "0300" },
                    new VoterInfo { Id = 4, BId = 8, PA = PartyAffiliations.Pro, UB = "0300" },
                }.ToList());

                // Only voter 1 qualifies: voter 2 has no UB, voter 3 is Against, and voter 4
                // belongs to block 8. The result carries its Id, P and UB.
                var upSync = voters.GetForUpSync(new BlockCode { BId = 7 });
                Assert.Equal(ApiStatus.Ok, upSync.Status);
                Assert.Equal((1L, "0345", "0300"), upSync.Result.Select(v => (v.Id, v.P, v.UB)).Single());
            }
        }
    }
}
