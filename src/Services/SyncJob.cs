/*
 * Runs background sync between the local database and remote services on long-lived pool tasks.
 * Init creates a shared block-id queue and starts four endless loops: one that keeps enqueuing
 * every stored block id, and three workers that upload queued geolocation logs, fill in missing
 * voter detail images, and process queued blocks (sibling discovery, voter down-sync, then
 * up-sync). The queue is the only state shared between the enqueuing loop and the block worker,
 * and QueueBlock works only after Init has created it. Each worker reports exceptions to AppCenter
 * and keeps looping, with Thread.Sleep pauses between passes and after failures.
 */
using Acr.UserDialogs;
using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.REST.DTOs;
using Microsoft.AppCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Welritec.SCMS.Apps.Services
{
    public class SyncJob
    {
        /// <summary>
        /// Unbounded queue of block ids, null until Init runs. Ids are never deduplicated, so the
        /// same block can be waiting several times at once.
        /// </summary>
        private static BlockingCollection<int> _blocksQueue;
        /// <summary>
        /// Stops Init from starting the loops twice; it is set only after all four tasks have been
        /// started.
        /// </summary>
        public static bool _initialized = false;
        public static void QueueBlock(int blockId)
        {
            // On an unbounded BlockingCollection, Add does not block; it releases a Take waiting
            // in SyncDownImages.
            _blocksQueue.Add(blockId);
        }
        public static void Init()
        {
            if (!_initialized)
            {
                // The queue must exist before the tasks start, because SyncDownImages takes from
                // it straight away.
                _blocksQueue = new BlockingCollection<int>();
                 // Enqueuing loop: each pass calls the synchronous Sync, then sleeps
                 // Constant.SyncDelay milliseconds on the pool thread.
                 Task.Run(async () =>
                {
                    Thread.CurrentThread.Name = "SyncJob Thread";
                    while (true)
                    {
                        // Every pass re-enqueues all blocks, even ones still waiting from the
                        // previous pass.
                        Sync();
                        Thread.Sleep(TimeSpan.FromMilliseconds(Constant.SyncDelay));
                    }
                });
                // None of these tasks is awaited or kept, so each loop runs for the life of the
                // process.
                Task.Run(async () => { await SyncUpGeolocationsThread(); });
                Task.Run(async () => { await SyncUpImagesThread(); });
                Task.Run(async () => { await SyncDownImages(); });
                _initialized = true;
            }
        }
        public static void Sync()
        {
            try
            {
                // The inner catch covers the query and enqueuing; the outer catch covers creating
                // and disposing the context.
                using (var db = new DatabaseContext())
                {
                    try
                    {
                        // Blocks with the lowest DownloadPercentage_ are queued first. ToList
                        // finishes the query before any id is added.
                        foreach (int blockId in db.BlockCodes.OrderBy(x => x.DownloadPercentage_).Select(x => x.BId).ToList())
                            QueueBlock(blockId);
                    }
                    catch (Exception ex)
                    {
                        AppCenter.TrackError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
        }
        static async Task SyncUpGeolocationsThread()
        {
            Thread.CurrentThread.Name = "Analysis client thread";
            // One client is reused across passes and replaced only after a non-success response.
            var analysisClient = Api.CreateAnalysisClient();
            while (true)
            {
                try
                {
                    // While offline, a toast is shown and the loop retries a minute later without
                    // opening the database.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        UserDialogs.Instance.Toast("No Internet");
                        Thread.Sleep(TimeSpan.FromMinutes(1));
                        continue;
                    }
                    using (var db = new DatabaseContext())
                    {
                        try
                        {
                            // One log row is sent per pass, with no ordering applied; an empty
                            // table waits a minute.
                            var nextItem = db.VoterAccessLogs.FirstOrDefault();
                            if (nextItem == null)
                            {
                                Thread.Sleep(TimeSpan.FromMinutes(1));
                                continue;
                            }
                            // Form fields carry each value's default ToString text.
                            var geoLocation = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("lat", nextItem.Lat.ToString()),
                                new KeyValuePair<string, string>("long_", nextItem.Long_.ToString()),
                                new KeyValuePair<string, string>("timeStamp", nextItem.TimeStamp.ToString()),
                                new KeyValuePair<string, string>("voter_Id", nextItem.Voter_Id.ToString()),
                            };
                            var resp = await analysisClient.PostAsync(Constant.UpdateUserGeoLocation, new FormUrlEncodedContent(geoLocation));
                            if (resp.IsSuccessStatusCode)
                            {
                                // A row is deleted only after the server accepts it, so a rejected
                                // row stays and is sent again on a later pass.
                                db.VoterAccessLogs.Remove(nextItem);
                                db.SaveChanges();
                            }
                            else
                            {
                                // On a non-success status the row is kept, the client is thrown
                                // away, and a new one is made after five minutes.
                                analysisClient.Dispose();
                                analysisClient = null;
                                Thread.Sleep(TimeSpan.FromMinutes(5));
                                analysisClient = Api.CreateAnalysisClient();
                            }
                        }
                        catch (Exception ex)
                        {
                            AppCenter.TrackError(ex);
                            // Database or network exceptions pause this loop for 30 seconds before
                            // the next try.
                            Thread.Sleep(30000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppCenter.TrackError(ex);
                }
            }
        }
        /// <summary>
        /// Fetches name, father-name and address data for voters that still lack it, a batch per
        /// pass, and writes it into the local voter rows.
        /// </summary>
        static async Task SyncUpImagesThread()
        {
            // Declared outside the try so the finally can dispose whatever client the pass
            // created.
            HttpClient client = null;
            if (Thread.CurrentThread.Name == "Thread Pool Worker")
                Thread.CurrentThread.Name = "Images Sync Thread";
            while (true)
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    UserDialogs.Instance.Toast("No Internet");
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                    continue;
                }
                string url = null;
                try
                {
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        try
                        {
                            // Voters whose Name is still null or empty have no detail images yet.
                            // Fifteen are picked per pass, by fewest tries, then block, then GNo.
                            var votersWithoutImages = db.Voters
                                                                  .OrderBy(x => x.DownloadTries)
                                                                  .ThenBy(x => x.BId)
                                                                  .ThenBy(x => x.GNo)
                                                                  .Where(x => x.Name == null || x.Name.Length == 0)
                                                                  .Select(x => new { x.GNo, x.BId })
                                                                  .Take(15).ToList();
                            // No voter is missing data, so the loop waits a minute before checking
                            // again.
                            if (votersWithoutImages.Count == 0)
                            {
                                Thread.Sleep(TimeSpan.FromMinutes(1));
                                continue;
                            }
                            // GNo values of the batch, each listed once.
                            List<string> gharanaNos       = votersWithoutImages.Select(x => x.GNo).Distinct().ToList();
                            var nextItem                  = votersWithoutImages.FirstOrDefault();
                            // Only the first voter's BId is used. For a batch of (G1, block 5) and
                            // (G2, block 7), the ids asked for are every block-5 voter with GNo G1
                            // or G2; the block-7 voter waits for a later pass. Voters of those
                            // households that already have data are included too.
                            long[] targetCNICs            = db.Voters.Where(x => gharanaNos.Contains(x.GNo) && x.BId == nextItem.BId).Select(x => x.Id).ToArray();
                            // The ids go into the query as JSON array text, such as [11,12].
                            url                           = Constant.votersV4GetImagesUri +
                                                                    $"?token={Helpers.DeviceToken.TokenToGuid()}" +
                                                                    $"&electoralBlockId={nextItem.BId}" +
                                                                    $"&cnics={JsonConvert.SerializeObject(targetCNICs)}";
                            // A new client is made for each request and disposed in the finally.
                            client                        = Api.CreateHttpClient(true);

                            var resp                      = await client.GetAsync(url);
                            if (resp.IsSuccessStatusCode)
                            {
                                // Expects a JSON array of objects with id, name, fName and
                                // adrress. Newtonsoft's byte[] conversion reads each string as
                                // base64.
                                var votersImages = JArray.Parse(await resp.Content.ReadAsStringAsync())
                                                   .Select(p => new VoterImagesDTO
                                                   {
                                                       Id = (long)p["id"],
                                                       Name = (byte[])p["name"],
                                                       FName = (byte[])p["fName"],
                                                       Adrress = (byte[])p["adrress"]
                                                   }).ToList();
                                // A voter missing from the response gets one more DownloadTries,
                                // which moves it behind the untried voters of every block.
                                foreach (VoterInfo voter in db.Voters.Where(x => targetCNICs.Contains(x.Id)).ToList())
                                {
                                    // Response entries are matched to local voters by Id.
                                    var voterImages = votersImages.FirstOrDefault(x => x.Id == voter.Id);
                                    if (voterImages == null)
                                        voter.DownloadTries += 1;
                                    else
                                    {
                                        // If the returned name is empty or null, the voter still
                                        // matches the missing-data filter but its DownloadTries
                                        // does not grow, so it can come back in the next batch.
                                        voter.Name = voterImages.Name;
                                        voter.FName = voterImages.FName;
                                        voter.Adrress = voterImages.Adrress;
                                    }
                                }
                                // All updates from the batch are saved together.
                                db.SaveChanges();
                                // A batch that brings no images waits before the next pass.
                                if (votersImages.Count == 0)
                                    Thread.Sleep(30000);
                            }
                            else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                client.Dispose();
                                // After asking for logout, the loop waits below and then keeps polling.
                                MessagingCenter.Send<object>(new object(), "Logout");
                            }
                            // Any failed status, 401 included, pauses the loop for 30 seconds.
                            if (!resp.IsSuccessStatusCode)
                                Thread.Sleep(30000);
                        }
                        catch (Exception ex)
                        {
                            // A failed parse, query or request pauses 30 seconds, and the voters
                            // keep their DownloadTries.
                            AppCenter.TrackError(ex);
                            Thread.Sleep(30000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppCenter.TrackError(ex);
                    Thread.Sleep(30000);
                }
                finally
                {
                    // Runs on every exit from the pass, including the continue taken when no voter
                    // is missing data.
                    client?.Dispose();
                }
            }
        }
        /// <summary>
        /// Processes queued blocks one at a time. Each block gets a one-time sibling discovery,
        /// then a down-sync of voters changed since DownSyncTime, then an up-sync of local voter
        /// changes, with each phase's status written to the block row.
        /// </summary>
        static async Task SyncDownImages()
        {
            while (true)
            {
                // Waits until online before taking an id. The check does not repeat while Take is
                // blocked.
                while (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    UserDialogs.Instance.Toast("No Internet");
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }
                int nextBlockId = 0;
                UnitOfWork uow = null;
                try
                {
                    // Take blocks this pool thread until an id is queued.
                    nextBlockId = _blocksQueue.Take();
                    uow = new UnitOfWork();
                    {
                        var block = uow.BlockCodesRepository.GetById(nextBlockId);
                        // If the block lookup is not Ok, the id is dropped; a later Sync pass will
                        // queue it again.
                        if (block.Status == ApiStatus.Ok)
                        {
                            var blockCode = block.Result;
                            // Sibling discovery runs once per block. The flag is set at the end
                            // whether or not the sibling call succeeded, so a failed call is not
                            // retried.
                            if (blockCode.SiblingsDownloaded == 0)
                            {
                                var siblingApi = await GeoLocationAPI.GetSiblingGeolocations(blockCode.BId);
                                if (siblingApi.Status == ApiStatus.Ok)
                                {
                                    foreach (var siblingItem in siblingApi.Result)
                                    {
                                        using (var db = new DatabaseContext())
                                        {
                                            // A new sibling is added as visible with
                                            // SiblingsDownloaded 1, so it skips its own discovery.
                                            // A hidden one is made visible the same way, and a
                                            // visible one is left as it is.
                                            var existing = db.BlockCodes.FirstOrDefault(x => x.BId == siblingItem.Id);
                                            if (existing == null)
                                                db.BlockCodes.Add(new BlockCode
                                                {
                                                    BId = siblingItem.Id,
                                                    Code = siblingItem.Code,
                                                    IsVisible = 1,
                                                    SiblingsDownloaded = 1,
                                                });
                                            else if (existing.IsVisible == 0)
                                            {
                                                existing.IsVisible = 1;
                                                existing.SiblingsDownloaded = 1;
                                            }
                                            await db.SaveChangesAsync();
                                        }
                                        // Every sibling is queued, new or not, and is handled
                                        // later by this same loop.
                                        QueueBlock(siblingItem.Id);
                                    }
                                }
                                blockCode.SiblingsDownloaded = 1;
                                uow.BlockCodesRepository.Update(blockCode);
                            }
                            // Started and its start time are saved before the down-sync call.
                            blockCode.DownStatus = JobStatus.Started;
                            blockCode.JobStartedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            uow.BlockCodesRepository.Update(blockCode);
                            var voterWebApi = await VoterApiHelper.SyncDownAsync(blockCode.DownSyncTime, blockCode.BId);
                            if (voterWebApi.Status == ApiStatus.Ok)
                            {
                                uow.VotersInfoRepository.AddOrUpdate(voterWebApi.Result);
                                blockCode.DownStatus = JobStatus.Completed;
                                // The watermark moves only when rows came back. For rows with TS
                                // 100 and 250, DownSyncTime becomes 250; an empty result keeps the
                                // old value.
                                if (voterWebApi.Result.Count > 0)
                                    blockCode.DownSyncTime = voterWebApi.Result.Max(x => x.TS);
                                uow.BlockCodesRepository.Update(blockCode);
                            }
                            else if (voterWebApi.Status == ApiStatus.Unauthorized)
                            {
                                // Unauthorized asks the app to log out, and the block still goes
                                // on to the up-sync phase.
                                MessagingCenter.Send<object>(new object(), "Logout");
                                blockCode.DownStatus = JobStatus.Logout;
                                uow.BlockCodesRepository.UpdateDownsyncStatus(blockCode);
                            }
                            else
                            {
                                blockCode.DownStatus = JobStatus.Failed;
                                uow.BlockCodesRepository.UpdateDownsyncStatus(blockCode);
                            }
                            // Up-sync runs whatever the down-sync outcome was.
                            var voterDB = uow.VotersInfoRepository.GetForUpSync(blockCode);
                            // When nothing needs sending, UpStatus is left unchanged, and the
                            // finally still disposes the unit of work.
                            if (voterDB.Status == ApiStatus.SyncUpNoVoter) continue;
                            // Each step below runs only if every earlier step succeeded, and the
                            // first failure ends with UpStatus Failed.
                            bool success = voterDB.Status == ApiStatus.Ok;
                            blockCode.UpStatus = JobStatus.Started;
                            blockCode.JobStartedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            if (success) success = uow.BlockCodesRepository.Update(blockCode);
                            if (success)
                                success = (await VoterApiHelper.SyncUpAsync(voterDB.Result)).Status == ApiStatus.Ok;
                            // This placeholder is never written to the block, because UpSyncTime
                            // is set only from an Ok result.
                            var maxTime = new ApiResult<long>(-1);
                            if (success)
                            {
                                maxTime = uow.VotersInfoRepository.GetMaxTime(voterDB.Result);
                                // The assignment inside the condition records whether reading the
                                // max time worked.
                                if (success = maxTime.Status == ApiStatus.Ok)
                                    blockCode.UpSyncTime = maxTime.Result;
                            }
                            if (success) success = uow.BlockCodesRepository.UpdateUpsyncTime(blockCode);
                            // The final up-sync status is saved on both success and failure.
                            blockCode.UpStatus = success ? JobStatus.Completed : JobStatus.Failed;
                            uow.BlockCodesRepository.UpdateUpsyncStatus(blockCode);
                        }
                    }
                }
                catch (Exception ex) { AppCenter.TrackError(ex); }
                finally { uow?.Dispose(); }
            }
        }
    }
}
