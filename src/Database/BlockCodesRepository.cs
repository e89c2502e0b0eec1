/*
 * Wraps EF Core access to the BlockCodes table for lookups, inserts and sync-bookkeeping updates,
 * all working on the DatabaseContext passed in at construction. Every public method catches any
 * exception, reports it through AppCenter.TrackError and returns a fallback (false, an empty
 * string, or an ApiResult with GenericUnknown) instead of throwing. The single-field update
 * methods attach the caller's object and mark one property modified. Update and UpdateJobStartTime
 * instead load the stored row and copy values onto it. AnyOngoing reads the status and
 * JobStartedAt values these updates write to decide whether a sync job is still running.
 */
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using System;
using System.Linq;
using System.Reflection;

namespace Welritec.SCMS.Apps.Database
{
    /// <summary>
    /// repository to all blockcode table query and insert- update
    /// </summary>
    public class BlockCodesRepository 
    {
        /// <summary>
        /// Built by UnitOfWork from the same context it gives the voters repository, so entities
        /// tracked by one call stay tracked for later calls on this context.
        /// </summary>
        private readonly DatabaseContext _databaseContext; //database context object

        #region Constructor
        /// <summary>
        /// repository constructor setting the database context
        /// </summary>
        public BlockCodesRepository(DatabaseContext databaseContext)
        {
            // Null is rejected here so later calls never fail on a missing context.
            _databaseContext = databaseContext ?? throw new ArgumentNullException(nameof(databaseContext));
        }
        #endregion
        /// <summary>
        /// Prefix for trace messages with the id appended, e.g. GetById(7) logs this text followed
        /// by 7.
        /// </summary>
        private static string strForBlockCode = "blockcode with block code id : ";
        #region GetById
        /// <summary>
        /// get blockcode for corresponding blockcode id
        /// </summary>
        /// <param name="id">primary id of the blockcode</param>
        /// <returns>status code and blockcode object</returns>
        public ApiResult<BlockCode> GetById(int id)
        {
            // Starts with a null result; its initial Status is whatever ApiResult sets, and only
            // the not-found and exception paths below overwrite it.
            var returnData = new ApiResult<BlockCode>(null);
            try
            {
                Log.Trace(strForBlockCode + id, nameof(GetById));
                // Find looks up by primary key, returning an instance this context already tracks
                // if there is one, otherwise querying the database; it gives null when nothing
                // matches.
                var oBlockCode = _databaseContext.BlockCodes.Find(id);
                returnData.Result = oBlockCode;
                if (oBlockCode == null)
                {
                    // A missing row is reported with the UnknownVoterSearch status while Result
                    // stays null.
                    returnData.Status = ApiStatus.UnknownVoterSearch;
                    
                }
                Log.Trace(returnData.Status == ApiStatus.Ok, nameof(GetById));
            }
            catch (Exception e)
            {
                // Any failure during lookup or logging turns the status into GenericUnknown.
                AppCenter.TrackError(e, null);
                returnData.Status = ApiStatus.GenericUnknown;
            }
            return returnData;
        }

        #endregion
        #region Exist
        /// <summary>
        /// check the blockcode exists for corresponding id
        /// </summary>
        /// <param name="id">blockcode id</param>
        /// <returns>status code</returns>
        public bool BlockCodeExists(int id)
        {
            var returnData = false;
            try
            {
                Log.Trace(strForBlockCode + id, nameof(BlockCodeExists));
                // Same key lookup as GetById, so an entity already tracked by this context counts
                // even if it has not been saved yet.
                var oBlockCode = _databaseContext.BlockCodes.Find(id);
                if (oBlockCode != null)
                {
                    returnData = true;   
                }
                Log.Trace(returnData, nameof(BlockCodeExists));
            }
            catch (Exception ex)
            {
                // Errors are reported and the method answers false, so a failed lookup reads the
                // same as a missing row.
                AppCenter.TrackError(ex, null);
            }
            return returnData;
        }
        #endregion
        #region Add
        /// <summary>
        /// add the blockcode to the database
        /// </summary>
        /// <param name="blockCode">blockcode object to add</param>
        /// <returns>status code</returns>
        public bool Add(BlockCode blockCode)
        {
            bool returnData = false;
            try
            {
                Log.Trace(strForBlockCode + blockCode.BId, nameof(Add));
                // Add starts tracking the entity in the Added state; the state check gates the
                // save below.
                returnData = _databaseContext.BlockCodes.Add(blockCode).State == Microsoft.EntityFrameworkCore.EntityState.Added;
                if (returnData)
                    returnData = _databaseContext.SaveChanges() == 1;
                Log.Trace(returnData, nameof(Add));
            }
            catch (Exception e)
            {
                // A null blockCode throws on the first trace line and ends here, giving false.
                AppCenter.TrackError(e, null);
            }
            return returnData;
        }
        #endregion

        #region Update Upsync Time
        /// <summary>
        /// update the sync time of blockcode
        /// </summary>
        /// <param name="blockCode">blockcode object to update</param>
        /// <returns>upadte status</returns>
        public bool UpdateUpsyncTime(BlockCode blockCode)
        {
            bool returnData = false;
            try
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log.Trace(methodName, nameof(UpdateUpsyncTime));
                Log.Trace(strForBlockCode + blockCode.BId, nameof(UpdateUpsyncTime));
                Log.Trace(methodName + " = " + blockCode.UpSyncTime, nameof(UpdateUpsyncTime));
                // Attach tracks the caller's instance as unchanged when its key is set, so marking
                // only UpSyncTime modified makes SaveChanges update that one column; if the
                // context already tracks a different instance with the same key, Attach throws and
                // the method returns false.
                _databaseContext.Attach(blockCode);
                _databaseContext.Entry(blockCode).Property(x => x.UpSyncTime).IsModified = true;
                // On an update, zero affected rows makes EF raise a concurrency exception, which
                // is caught below, so a missing row also yields false.
                returnData = _databaseContext.SaveChanges() == 1;
                Log.Trace(returnData, nameof(UpdateUpsyncTime));
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e, null);
            }
            return returnData;
        }
        #endregion
        #region Update Downsync time
        /// <summary>
        /// update the sync time of blockcode
        /// </summary>
        /// <param name="blockCode">blockcode object to update</param>
        /// <returns>upadte status</returns>
        public bool UpdateDownsyncTime(BlockCode blockCode)
        {
            bool returnData = false;
            try
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log.Trace(methodName, nameof(UpdateDownsyncTime));
                Log.Trace(strForBlockCode + blockCode.BId, nameof(UpdateDownsyncTime));
                Log.Trace(methodName + " = " + blockCode.DownSyncTime, nameof(UpdateDownsyncTime));
                _databaseContext.Attach(blockCode);
                // Same attach-and-mark pattern as UpdateUpsyncTime, writing only DownSyncTime.
                _databaseContext.Entry(blockCode).Property(x => x.DownSyncTime).IsModified = true;
                returnData = _databaseContext.SaveChanges() == 1;
                Log.Trace(returnData, nameof(UpdateDownsyncTime));
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e, null);
            }
            return returnData;
        }
        #endregion
        #region Update Downsync Job Status
        /// <summary>
        /// update down sync job status of block code
        /// </summary>
        /// <param name="blockCode">blokc code object to update</param>
        /// <returns>updated status</returns>
        public bool UpdateDownsyncStatus(BlockCode blockCode)
        {
            var returnData = false;
            try
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log.Trace(methodName, nameof(UpdateDownsyncStatus));
                Log.Trace(strForBlockCode + blockCode.BId, nameof(UpdateDownsyncStatus));
                Log.Trace(methodName + " = " + blockCode.DownStatus, nameof(UpdateDownsyncStatus));
                _databaseContext.Attach(blockCode);
                // Only DownStatus is written; other fields on the passed object are ignored even
                // if they differ from the stored row.
                _databaseContext.Entry(blockCode).Property(x => x.DownStatus).IsModified = true;
                returnData = _databaseContext.SaveChanges() == 1;
                Log.Trace(returnData, nameof(UpdateDownsyncStatus));
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e, null);
            }
            return returnData;
        }
        #endregion
        #region Update Upsync Job Status
        /// <summary>
        /// update the upsync job status of blockcode
        /// </summary>
        /// <param name="blockCode">blokc code object to update</param>
        /// <returns>updated status</returns>
        public bool UpdateUpsyncStatus(BlockCode blockCode)
        {
            var returnData = false;
            try
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log.Trace(methodName, nameof(UpdateUpsyncStatus));
                Log.Trace(strForBlockCode + blockCode.BId, nameof(UpdateUpsyncStatus));
                Log.Trace(methodName + " = " + blockCode.UpStatus, nameof(UpdateUpsyncStatus));
                _databaseContext.Attach(blockCode);
                // Writes only UpStatus; AnyOngoing treats a Started value here, together with a
                // recent JobStartedAt, as a running job.
                _databaseContext.Entry(blockCode).Property(x => x.UpStatus).IsModified = true;
                returnData = _databaseContext.SaveChanges() == 1;
                Log.Trace(returnData, nameof(UpdateUpsyncStatus));
            }
            catch (Exception e)
            {
                AppCenter.TrackError(e, null);
            }
            return returnData;
        }
        #endregion

        #region Update
        /// <summary>
        /// update the blockcode table
        /// </summary>
        /// <param name="blockCode">blockcode object</param>
        /// <returns>update status</returns>
        public bool Update(BlockCode blockCode)
        {
            try
            {
                Log.Trace(strForBlockCode + blockCode.BId, nameof(Update));
                // Unlike the attach-based methods, this loads the stored row so all five sync
                // fields can be copied onto a tracked entity.
                var existingBlockCode = _databaseContext.BlockCodes.FirstOrDefault(x => x.BId == blockCode.BId);   //getting existing model object
                // No match returns false without saving anything.
                if (existingBlockCode == null)
                    return false;
                existingBlockCode.UpStatus = blockCode.UpStatus;             //updating upsync status
                existingBlockCode.UpSyncTime = blockCode.UpSyncTime;         //updating upsycn time
                existingBlockCode.DownStatus = blockCode.DownStatus;         //updating downsync status
                existingBlockCode.DownSyncTime = blockCode.DownSyncTime;     //updating downsync time
                existingBlockCode.JobStartedAt = blockCode.JobStartedAt;         //updating job start time
                // EF writes only values that changed, so if all five fields already equal the
                // stored ones nothing is saved and the method returns false.
                return _databaseContext.SaveChanges() > 0;                             //save database changes 
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex, null);
                return false;
            }
        }
        #endregion
        #region AnyOngoing
        /// <summary>
        /// check any job is ongoing
        /// </summary>
        /// <returns>Is any job ongoing</returns>
        public bool AnyOngoing()
        {
            bool returnData = false;
            try
            {
                // Cutoff in Unix milliseconds; only jobs started after it count. For example, with
                // now at 1,000,000 and a SyncDelay of 300,000, the cutoff is 700,000, so a job
                // started at 650,000 is treated as stale.
                long cutdownJobTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - Constant.SyncDelay;
                // A row counts only if either direction is Started and its start time is newer
                // than the cutoff; a Started row with an older JobStartedAt is ignored.
                var blkCode = _databaseContext.BlockCodes.FirstOrDefault(b=>(b.DownStatus==JobStatus.Started || b.UpStatus == JobStatus.Started) && b.JobStartedAt >cutdownJobTime);
                if (blkCode!=null)
                    returnData= true;
                Log.Trace(returnData, nameof(AnyOngoing));
            }
            catch (Exception ex)
            {
                // Failures answer false, meaning no job is reported as ongoing.
                AppCenter.TrackError(ex, null);
            }
            return returnData;
        }
        #endregion
     
        #region GetCode
        /// <summary>
        /// get block code ForCurrent block id
        /// </summary>
        /// <param name="blockId">block id</param>
        /// <returns>block code corresponding to the block id</returns>
        public string GetCode(int blockId)
        {
            // Empty string is returned both for an unknown id and for a failed lookup, so callers
            // cannot tell the two apart.
            var returnData = "";
            try
            {
                Log.Trace(strForBlockCode + blockId, nameof(GetCode));
                var oBlockCode = _databaseContext.BlockCodes.Find(blockId);
                bool success = false;
                if(oBlockCode != null)
                {
                    returnData = oBlockCode.Code;
                    success = true;
                }
                Log.Trace(success, nameof(GetCode));
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex, null);
            }
            return returnData;
        }
        #endregion

        #region Job Start Time
        /// <summary>
        /// Loads the row with Find by BId and copies only JobStartedAt onto it; returns false when
        /// no row matches, when the start time is unchanged so nothing is written, or when the save
        /// writes more than one row.
        /// </summary>
        public bool UpdateJobStartTime(BlockCode blockCode)
        {
            bool returnData = false;
            try
            {
                var methodName = MethodBase.GetCurrentMethod().Name;
                Log.Trace(methodName, nameof(UpdateJobStartTime));
                Log.Trace(strForBlockCode + blockCode.BId, nameof(UpdateJobStartTime));
                Log.Trace(methodName + " = " + blockCode.JobStartedAt, nameof(UpdateJobStartTime));
                var existingBlockCode = _databaseContext.BlockCodes.Find(blockCode.BId);
                if (existingBlockCode != null)
                {
                    existingBlockCode.JobStartedAt = blockCode.JobStartedAt;
                    returnData = _databaseContext.SaveChanges() == 1;
                }
                Log.Trace(returnData, nameof(UpdateJobStartTime));
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex, null);
            }
            return returnData;
        }
        #endregion


    }
}
