/*
 * Stores, reads and syncs voter records through one Entity Framework Core context that is handed
 * in once and shared by every method, so entities tracked by one call remain tracked for the next.
 * Lookups return ApiResult wrappers whose Status tells why a result is empty, while the write
 * methods return a bool that is true only when SaveChanges reports exactly the expected number of
 * affected rows. Sync works by timestamp: GetMaxTime gives the newest TS per block, GetForUpSync
 * picks marked records to send, and AddOrUpdate merges incoming records only when they are newer.
 * Every method catches its own exceptions and reports failure through its return value instead of
 * throwing. ClearData blanks every record and then deletes the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using Microsoft.EntityFrameworkCore;
using Xamarin.Essentials;

namespace Welritec.SCMS.Apps.Database
{
    public class VotersInfoRepository
    {
        /// <summary>
        /// Log prefixes; the id being handled is appended after the colon.
        /// </summary>
        private static string strForVoters = "VoterInfo with voter id : ";
        private static string strForBlockCode = "blockcode with block code id : ";

        public VotersInfoRepository(DatabaseContext databaseContext)
        {
            // A null context fails at construction rather than on the first query.
            _databaseContext = databaseContext ?? throw new ArgumentNullException(nameof(databaseContext));
        }

        private readonly DatabaseContext _databaseContext;

        public ApiResult<List<VoterInfo>> GetById(long id, Location location)
        {
            var ret = new ApiResult<List<VoterInfo>>(new List<VoterInfo>());
            try
            {
                Log.Trace(strForVoters + id);
                List<VoterInfo> household;
                // A voter only counts as found when Name is non-null and has at least one element,
                // so a row whose Name is empty gives UnknownVoterSearch.
                var voter = _databaseContext.Voters.FirstOrDefault(x => x.Id == id && x.Name != null && x.Name.Length > 0);
                if (voter != null)
                {
                    // Each successful lookup writes an access log with the current Unix time in
                    // milliseconds; a null location is stored as latitude and longitude 0. This is
                    // saved before the household query, so the log is kept even if that query
                    // later throws.
                    _databaseContext.VoterAccessLogs.Add(new VoterAccessLog { Voter_Id = voter.Id, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Lat = location?.Latitude ?? 0, Long_ = location?.Longitude ?? 0 });
                    _databaseContext.SaveChanges();

                    // The household is every other voter sharing both GNo and BId with the found
                    // voter; the found voter is excluded here so it is not listed twice.
                    household = _databaseContext.Voters.Where(x => x.Id != voter.Id && x.GNo == voter.GNo && x.BId == voter.BId).ToList();
                    if (household != null && household.Count > 0)
                    {
                        ret.Result.AddRange(household);
                    }
                    // Inserting at index 0 keeps the searched voter first, followed by its
                    // household, e.g. a voter with two housemates gives a list of three.
                    ret.Result.Insert(0, voter);

                }
                else
                {
                    ret.Status = ApiStatus.UnknownVoterSearch;
                }

                Log.Trace(ret.IsSuccess());
            }
            catch (Exception exc)
            {
                AppCenter.TrackError(exc);
                ret.Status = ApiStatus.GenericUnknown;
            }

            return ret;
        }

        public bool AddList(List<VoterInfo> voters)
        {
            bool ret = false;
            try
            {
                // Voters whose Id is already stored are dropped; duplicates within the incoming
                // list itself are not filtered against each other.
                var voterIds = _databaseContext.Voters.Select(v => v.Id);
                var onlyNewVoters = voters.Where(v => !voterIds.Contains(v.Id)).ToList();
                _databaseContext.Voters.AddRange(onlyNewVoters);
                var cnt = _databaseContext.SaveChanges();
                Log.Trace($"voters actual = {voters.Count}, filtered = {onlyNewVoters.Count}, added = {cnt} ");
                // True when every filtered voter was written; an empty input or one with no new
                // voters gives 0 == 0, i.e. true.
                ret = (cnt == onlyNewVoters.Count);
                Log.Trace(ret);
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e);
            }

            return ret;
        }

        public bool Update(VoterInfo voterInfo)
        {
            bool ret = false;
            try
            {
                Log.Trace(strForVoters + voterInfo.Id);
                // Attach starts the entity as Unchanged, so only the eight properties flagged
                // below are written and every other column keeps its stored value.
                _databaseContext.Attach(voterInfo);
                _databaseContext.Entry(voterInfo).Property(x => x.P).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.PA).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.PAL).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.G).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.PS).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.UC).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.TS).IsModified = true;
                _databaseContext.Entry(voterInfo).Property(x => x.UB).IsModified = true;
                // True only if exactly one row was affected; attaching a voter whose key is
                // already tracked throws and ends in false.
                ret = _databaseContext.SaveChanges() == 1;
                Log.Trace(ret);
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e);
            }

            return ret;
        }

        public bool UpdateAll(List<VoterInfo> voters)
        {
            bool ret = false;
            try
            {
                foreach (var voter in voters)
                {
                    Log.Trace(strForVoters + voter.Id);
                    _databaseContext.Attach(voter);
                    _databaseContext.Entry(voter).Property(x => x.P).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.PA).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.PAL).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.G).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.PS).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.UC).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.TS).IsModified = true;
                    _databaseContext.Entry(voter).Property(x => x.UB).IsModified = true;
                }
                // All attached voters are saved in one call, so success means one affected row per
                // voter; an empty list gives true.
                ret = _databaseContext.SaveChanges() == voters.Count;
                Log.Trace(ret);
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e);
            }

            return ret;
        }

        public bool AddOrUpdate(List<VoterInfo> voterList)
        {
            bool ret = false;
            try
            {
                Log.Trace("voters to be added/updated count : " + voterList.Count);
                int cnt = 0;
                foreach (var v in voterList)
                {
                    // Find looks at tracked entities before querying the database.
                    var existing = _databaseContext.Voters.Find(v.Id);
                    if (existing == null)
                    {
                        if (_databaseContext.Voters.Add(v).State == EntityState.Added)
                        {
                            cnt++;
                        }
                    }
                    else
                    {
                        // Only a strictly newer incoming TS overwrites: stored TS 100 and incoming
                        // 150 is copied, incoming 100 is skipped and not counted. G, PS and UC are
                        // not copied here, unlike in Update.
                        if (existing.TS < v.TS)
                        {
                            existing.TS = v.TS;
                            existing.P = v.P;
                            existing.PA = v.PA;
                            existing.PAL = v.PAL;
                            existing.RV = v.RV;
                            // An existing UB is kept; the incoming UB only fills it when the
                            // stored one is null.
                            existing.UB = existing.UB ?? v.UB;
                            cnt++;
                        }
                    }
                }
                // The count includes only added and overwritten voters, so skipped older records
                // do not make the comparison fail.
                ret = _databaseContext.SaveChanges() == cnt;
                Log.Trace(ret);
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e);
            }

            return ret;
        }

        public ApiResult<List<VoterInfo>> GetForUpSync(BlockCode blockCode)
        {
            // On an exception Result stays null with GenericUnknown, while an empty match gives an
            // empty list with SyncUpNoVoter.
            var ret = new ApiResult<List<VoterInfo>>(null);
            try
            {
                Log.Trace(strForBlockCode + blockCode.BId);
                // Only voters of this block with PA of Pro and a non-null UB are selected, and
                // each is projected to a new VoterInfo holding the six fields sent upward; all
                // other fields stay at their defaults. The join yields one row per matching
                // BlockCodes row with this BId.
                ret.Result = (from vot in _databaseContext.Voters
                              join blo in _databaseContext.BlockCodes on vot.BId equals blo.BId
                              where blo.BId == blockCode.BId && vot.PA == PartyAffiliations.Pro && vot.UB != null
                              select new VoterInfo
                              {
                                  Id = vot.Id,
                                  P = vot.P,
                                  PA = vot.PA,
                                  PAL = vot.PAL,
                                  UB = vot.UB,
                                  TS = vot.TS
                              }).ToList();
                if (ret.Result.Count() == 0)
                {
                    ret.Status = ApiStatus.SyncUpNoVoter;
                }

            }
            catch (Exception e)
            {
                AppCenter.TrackError(e);
                ret.Status = ApiStatus.GenericUnknown;
            }
            return ret;
        }

        public ApiResult<BlockTimeStamp> GetMaxTime(BlockCode blockCode)
        {
            var ret = new ApiResult<BlockTimeStamp>(null);
            try
            {
                Log.Trace(strForBlockCode + blockCode.BId);
                // Filtering to one BId before grouping leaves at most one group, whose Max TS is
                // the block's newest timestamp; a block with no voters gives null and Failure.
                var maxTimes = (from voter in _databaseContext.Voters
                                where voter.BId == blockCode.BId
                                group voter by voter.BId
                                into grp
                                select
                                new BlockTimeStamp { BId = grp.Key, TimeStamp = grp.Max(o => o.TS) }).FirstOrDefault();
                if (maxTimes != null)
                {
                    ret.Result = maxTimes;
                    Log.Trace("Max time :" + maxTimes.TimeStamp);
                }
                else
                {
                    ret.Status = ApiStatus.Failure;
                }

                Log.Trace(ret.Status == ApiStatus.Ok);
            }
            catch (Exception exc)
            {
                AppCenter.TrackError(exc);
                ret.Status = ApiStatus.GenericUnknown;
            }
            return ret;
        }
        public ApiResult<long> GetMaxTime(List<VoterInfo> voterInfoList)
        {
            // -1 remains the Result when Max throws, as it does for an empty or null list, with
            // GenericUnknown set.
            var ret = new ApiResult<long>(-1);
            try
            {
                Log.Trace("From voterlist");
                ret.Result = voterInfoList.Max(x => x.TS);
                Log.Trace(voterInfoList != null);
            }
            catch (Exception e)
            {
                // Unlike the other methods, this failure goes to Log.Exception rather than
                // AppCenter.
                Log.Exception(e);
                ret.Status = ApiStatus.GenericUnknown;
            }
            return ret;
        }

        public async Task<ApiResult<List<VoterInfo>>> GetMarkedVoter(string markedBy)
        {
            var ret = new ApiResult<List<VoterInfo>>(new List<VoterInfo>());
            try
            {
                // Matches voters whose UB equals markedBy; on an exception Result stays the empty
                // list from the start and Status is Failure without any error tracking.
                ret.Result = await _databaseContext.Voters.Where(v => v.UB == markedBy).ToListAsync();
            }
            catch (Exception)
            {
                ret.Status = ApiStatus.Failure;
            }


            return ret;
        }

        public async Task<bool> ClearData()
        {
            try
            {
                // Every stored voter is loaded and overwritten in place, and the changes are
                // written by the SaveChanges below before the database is deleted.
                await _databaseContext.Voters.ForEachAsync(v =>
                {
                    // Images that have not arrived yet stay empty, as FName does.
                    v.Adrress = new byte[v.Adrress?.Length ?? 0];
                    // Byte fields are replaced by zero-filled arrays of the same length, e.g. a
                    // 12-element Name becomes 12 zeros; a null one becomes an empty array.
                    v.Name = new byte[v.Name?.Length ?? 0];
                    v.FName = new byte[v.FName?.Length ?? 0];
                    v.Area = "";
                    v.BCode = "";
                    v.Age = "";
                    v.G = Gender.Unknown;
                    // The chained assignment sets all seven string fields to an empty string.
                    v.SNo = v.GNo = v.NA = v.PP = v.UC = v.PS = v.P = "";
                    v.BId = 0;
                    v.PA = PartyAffiliations.Unknown;
                    v.PAL = PartyAffiliationLevels.Unknown;
                });
                var cnt = _databaseContext.SaveChanges();
                Log.Trace($"Cleared out entries > {cnt}");
                // EnsureDeleted removes the whole database, so the context has no voter table to
                // use until the database is created again.
                _databaseContext.Database.EnsureDeleted();
                return true;

            }
            catch (Exception exc)
            {
                AppCenter.TrackError(exc);
            }

            // Reached only when blanking, saving or deleting threw; the exception is tracked and
            // the caller sees false.
            return false;
        }
    }
}
