/*
 * Shows the current user's marked voters, reading them from the local database first and
 * downloading from the server only when none are stored there. A successful download is written to
 * the local repository and then replaces MarkedVoters, whose setter also rewrites Title with the
 * count. Selecting a voter starts navigation at once through the base class. RefreshCommand always
 * downloads, skipping the local read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Acr.UserDialogs;
using Xamarin.Forms;

using Welritec.SCMS.Apps;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Database;

namespace Welritec.SCMS.Apps.ViewModel {
    public class MarkedVotersViewModel : ViewModelBase {

        #region Bindable Props

        private string _title;
        public string Title {
            get {
                return _title;
            }
            set {
                this.SetProperty(ref this._title, value);
            }
        }

        private VoterInfo _selectedVoter;
        public VoterInfo SelectedVoter {
            get {
                return this._selectedVoter;
            }
            set {
                this.SetProperty(ref this._selectedVoter, value);
                // Navigation runs on every assignment, with the assigned voter as the argument.
                base.OnNavigate(value);
            }
        }

         private ObservableCollection<VoterInfo> _markedVoters;
        public ObservableCollection<VoterInfo> MarkedVoters {
            get {
                return this._markedVoters;
            }
            set {
                this.SetProperty(ref this._markedVoters, value);
                // For example, a collection of 3 voters sets Title to "Marked Voters (3)".
                this.Title = $"Marked Voters ({value.Count})";
            }
        }

        #endregion

        public ICommand RefreshCommand { get; private set; }

        public MarkedVotersViewModel(IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {
            this.RefreshCommand = new Command(async () => {
                await this.DownloadMarkedVoters();
            });
        }

        /// <summary>
        /// Looks up voters stored for Settings.Mobile; an empty result falls through to a download,
        /// and that download's outcome decides what is shown.
        /// </summary>
        public async Task OnLoadMarkedVoters() {

            using (var unitOfWork= new UnitOfWork()) {
                var result = await unitOfWork.VotersInfoRepository.GetMarkedVoter(Settings.Mobile);
                if (result.Result.Count == 0) {
                    await this.DownloadMarkedVoters();
                    return;
                }
                this.MarkedVoters = new ObservableCollection<VoterInfo>(result.Result);
            }
        }

        /// <summary>
        /// Shows a loading mask, fetches from the server and, on Ok, stores the list locally and
        /// then binds it. On failure the current list is left as it was; the mask is hidden before
        /// the status is logged and the error popup appears.
        /// </summary>
        private async Task DownloadMarkedVoters() {
            this.Dialogs.ShowLoading("انتظار فرمایں، آپ کے ووٹرز کا ڈیٹا ڈاونلوڈ کیا جا رہا ہے۔", MaskType.Black);
            ApiResult<List<VoterInfo>> result = await VoterApiHelper.MyMarkedVoters();

            if (result.Status == ApiStatus.Ok)
            using (var unitOfWork = new UnitOfWork()) {
                unitOfWork.VotersInfoRepository.AddList(result.Result);
            }

            if (result.Status == ApiStatus.Ok) {
                this.MarkedVoters = new ObservableCollection<VoterInfo>(result.Result);
            }

            this.Dialogs.HideLoading();
            if (result.Status != ApiStatus.Ok) {
                Log.Trace(result.Status);
                Popup.Show(result, "SCMS");
            }
        }
    }
}
