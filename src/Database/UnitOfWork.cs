/*
 * Creates one DatabaseContext per instance and hands that same context to each repository, which
 * is built lazily on first access and then reused. Because the context is shared, entities tracked
 * through one repository are seen by the other within the same unit. Disposing the unit disposes
 * the context, after which repositories already handed out hold a disposed context.
 */
using System;

namespace Welritec.SCMS.Apps.Database
{
    public class UnitOfWork : IDisposable
    {
        #region Fields
        /// <summary>
        /// Lets Dispose run only once: a second call returns early instead of disposing the context
        /// again.
        /// </summary>
        private bool disposed;

        private VotersInfoRepository _votersInfoRepository;
        private BlockCodesRepository _blockCodesRepository;

        #endregion

        #region Constructor
        /// <summary>
        /// unit of work to all the repositories
        /// </summary>
        public UnitOfWork()
        {
           databaseContext = new DatabaseContext();
        }
        #endregion

        #region Repository
        /// <summary>
        /// get voters info repository
        /// </summary>
        public VotersInfoRepository VotersInfoRepository
        {
            get
            {
                // Built on first access only; later reads return the same instance.
                if (_votersInfoRepository == null)
                {
                    _votersInfoRepository = new VotersInfoRepository(databaseContext);
                }
                return _votersInfoRepository;
            }
        }
        /// <summary>
        /// get blockcode repository 
        /// </summary>
        public BlockCodesRepository BlockCodesRepository
        {
            get
            {
                if (_blockCodesRepository == null)
                {
                    _blockCodesRepository = new BlockCodesRepository(databaseContext);
                }
                return _blockCodesRepository;
            }
        }




        public DatabaseContext databaseContext { get; }




        #endregion
        #region Methods
        private async System.Threading.Tasks.Task<bool> SaveChangesAsync()
        {
            try
            {
                // Any exception is reported and gives false; the number of rows saved is not
                // inspected.
                await databaseContext.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex, null);
                return false;
            }
        }
        #endregion

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                databaseContext.Dispose();

            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
