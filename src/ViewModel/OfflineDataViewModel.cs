/*
 * Tracks how far each block's voter data has been downloaded for offline use. Create hands out one
 * shared instance, whose constructor starts a background loop that about every two seconds reads
 * the block codes from the local database, recomputes and saves the percentage for blocks under
 * 100, and mirrors every block into Blocks on the main thread. SyncCommand runs SyncJob.Sync.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Acr.UserDialogs;
using Microsoft.EntityFrameworkCore;

using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.Services;
using Welritec.SCMS.Apps.Helpers;


namespace Welritec.SCMS.Apps.ViewModel {

    public class OfflineDataViewModel : ViewModelBase {

        private static OfflineDataViewModel _instance;
        /// <summary>
        /// Returns the same instance after the first call; the arguments of later calls are
        /// ignored.
        /// </summary>
        public static OfflineDataViewModel Create(IUserDialogs dialogs, INavigation navigation) {
            _instance = _instance ?? new OfflineDataViewModel(dialogs, navigation);
            return _instance;
        }

        #region bindable props
        public ObservableCollection<BlockCodeBindable> Blocks { get; }
        #endregion

        #region command
        public ICommand SyncCommand { get; private set; }
        #endregion

        /// <summary>
        /// The polling loop runs while this is true.
        /// </summary>
        bool _keepRunning = true;

        /// <summary>
        /// Task running the polling loop started in the constructor.
        /// </summary>
        private Task _timer;

        OfflineDataViewModel(IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {

            Blocks = new ObservableCollection<BlockCodeBindable>();

            this.SyncCommand = new Command(() => {
                    SyncJob.Sync();
            });

            _timer = Task.Run(async () => {
                // Included in the error toast text.
                double p = 0;
                while (_keepRunning) {
                    try {
                        using (DatabaseContext dbc = new DatabaseContext()) {
                            var loadedBlocks = await dbc.BlockCodes.OrderBy(x => x.Code).ToListAsync();
                            foreach (var block in loadedBlocks) {
                                if (block.DownloadPercentage_ < 100) { // don't change if block is 100% downloaded
                                    // A voter counts as downloaded once it has a non-empty Name;
                                    // with 30 of 120 named voters, percentage is 0.25 and the
                                    // stored value 25.
                                    int totalRegistered = dbc.Voters.Count(x => x.Name != null && x.Name.Length > 0 && x.BId == block.BId);
                                    int totalVoters = dbc.Voters.Count(x => x.BId == block.BId);
                                    // A block with no voters yields 0 rather than dividing by
                                    // zero.
                                    double percentage = totalVoters == 0 ? 0 : (double)totalRegistered / totalVoters;
                                    // Stored as a percentage rounded to two decimals; 1 of 3 gives
                                    // 33.33.
                                    block.DownloadPercentage_ = Math.Round(percentage * 100, 2);
                                    // Saved per block, so a later exception keeps the updates
                                    // already made in this pass.
                                    dbc.SaveChanges();
                                }

                                // Blocks is matched by BId, and changed, on the main thread because
                                // the collection is bound to the UI.
                                Device.BeginInvokeOnMainThread(() => {
                                    var bindableBlock = Blocks.FirstOrDefault(x => x.Id == block.BId);
                                    if (bindableBlock == null) {
                                        // A block seen for the first time is added; known ones are
                                        // updated in place.
                                        Blocks.Add(BlockCodeBindable.From(block));
                                    } else {
                                        bindableBlock.Update(block);
                                    }
                                });
                            }
                        }
                    } catch (Exception ex) {
                        // Any exception in a pass is shown as a toast and the loop goes on.
                        dialogs.Toast(ex.Message + $" p={p}");
                    } finally {
                        // Sleeping in finally keeps the two-second pause after failed passes too;
                        // Thread.Sleep blocks the thread-pool thread running the loop.
                        Thread.Sleep(1000 * 2);
                    }
                }
            });
        }

        public void Terminate() {
        }
    }
}
