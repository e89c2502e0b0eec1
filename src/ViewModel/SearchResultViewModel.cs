/*
 * PerformSearch looks the CNIC up locally and asks the server only when the local lookup reports
 * UnknownVoterSearch. It stores what the server returns, queues the voter's block for sync, then
 * reads locally again. The first match becomes the card shown, and the rest wait in _household
 * until SeeDetailCommand appends them. Every edit command changes the voter and writes it back
 * through Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.Services;

namespace Welritec.SCMS.Apps.ViewModel {
    /// <summary>
    /// Looks a CNIC up, in the local database first and then on the server, and acts on the voters
    /// shown: call, message, save a phone number or a party affiliation.
    /// </summary>
    public class SearchResultViewModel : ViewModelBase {

        /// <summary>
        /// The CNIC digits as a number, set once by the constructor.
        /// </summary>
        private readonly long _id;
        private List<VoterInfo> _household = new List<VoterInfo>();

        #region Bindable Props

        private string _status;
        public string Status {
            get {
                return this._status;
            }
            set {
                this.SetProperty(ref this._status, value);
            }
        }

        private bool _isVisible;
        public bool IsVisible {
            get {
                return this._isVisible;
            }
            set {
                this.SetProperty(ref this._isVisible, value);
            }
        }

        private bool _isDetailCommandVisible;
        public bool IsDetailCommandVisible {
            get {
                return this._isDetailCommandVisible;
            }
            set {
                this.SetProperty(ref this._isDetailCommandVisible, value);
            }
        }

        public ObservableCollection<VoterInfo> VoterList { get; } = new ObservableCollection<VoterInfo>();

        #endregion

        #region Commands
        public ICommand SeeDetailCommand { get; private set; }
        public ICommand DialCommand { get; private set; }
        public ICommand MessageCommand { get; private set; }
        public ICommand WhatsAppMessageCommand { get; private set; }
        public ICommand UpdatePhoneCommand { get; private set; }
        public ICommand PartyAffiliationProCommand { get; private set; }
        public ICommand PartyAffiliationAgainstCommand { get; private set; }
        #endregion

        public SearchResultViewModel(string cnic, IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {
            // Dashes are removed before parsing, so 12345-1234567-1 becomes 1234512345671;
            // anything else that is not digits makes long.Parse throw.
            this._id = long.Parse(cnic.Replace("-", ""));
            this.SeeDetailCommand = new Command(() => {
                this._household.ForEach(this.VoterList.Add);
                // Hiding the command keeps the page from appending the household a second time.
                this.IsDetailCommandVisible = false;
            });
            this.DialCommand = new Command<VoterInfo>(v => Device.OpenUri(new Uri($"tel:{v.P}")));
            this.MessageCommand = new Command<VoterInfo>(v => Device.OpenUri(new Uri($"sms:{v.P}")));
            this.WhatsAppMessageCommand = new Command<VoterInfo>(v => Device.OpenUri(new Uri($"whatsapp://send?phone={v.P}")));
            this.UpdatePhoneCommand = new Command<VoterInfo>(async v => {
                var answer = await this.Dialogs.PromptAsync("موبائل نمبر درج کریں", "SCMS");
                // Cancel or a blank answer leaves the voter untouched.
                if (answer.Ok && !string.IsNullOrWhiteSpace(answer.Text)) {
                    v.P = answer.Text.Trim();
                    this.Save(v);
                }
            });
            this.PartyAffiliationProCommand = new Command<VoterInfo>(v => { v.PA = PartyAffiliations.Pro; this.Save(v); });
            this.PartyAffiliationAgainstCommand = new Command<VoterInfo>(v => { v.PA = PartyAffiliations.Against; this.Save(v); });
        }

        public async Task PerformSearch() {
            this.IsBusy = true;
            // May give null when no location is known; the value is passed to GetById as it is.
            var location = await Geolocation.GetLastKnownLocationAsync();
            ApiResult<List<VoterInfo>> result;
            using (var unitOfWork = new UnitOfWork()) {
                result = unitOfWork.VotersInfoRepository.GetById(this._id, location);
            }
            // Only a local UnknownVoterSearch goes to the server; any other local status is shown
            // as it is.
            if (result.Status == ApiStatus.UnknownVoterSearch) {
                var remote = await VoterApiHelper.SearchVoter(this._id);
                // An Ok answer with an empty list counts as not found: result keeps its local
                // status and text.
                if (remote.Status == ApiStatus.Ok && remote.Result.Count > 0) {
                    using (var unitOfWork = new UnitOfWork()) {
                        unitOfWork.VotersInfoRepository.AddList(remote.Result);
                        var voter = remote.Result.First(x => x.Id == this._id);
                        // Both checks short-circuit. The block is added only when it is absent,
                        // and queued only when that add succeeds, so a block already stored is not
                        // queued again here.
                        if (!unitOfWork.BlockCodesRepository.BlockCodeExists(voter.BId)
                            && unitOfWork.BlockCodesRepository.Add(new BlockCode { BId = voter.BId, Code = voter.BCode, UC = voter.UC, IsVisible = 1 })) {
                            SyncJob.QueueBlock(voter.BId);
                        }
                        // Reading back from the local database means a server hit shows exactly
                        // what a local hit would.
                        result = unitOfWork.VotersInfoRepository.GetById(this._id, location);
                    }
                } else if (remote.Status != ApiStatus.UnknownVoterSearch) {
                    // Errors other than not found, such as Unauthorized, show the server's text
                    // instead of the local one.
                    result.ErrorString = remote.ErrorString;
                }
            }

            this.VoterList.Clear();
            this.IsVisible = result.Status == ApiStatus.Ok;
            if (this.IsVisible) {
                // For example, with four entries the first is shown now, three go to _household,
                // and the detail command appears.
                this.VoterList.Add(result.Result[0]);
                this._household = result.Result.Skip(1).ToList();
                this.Status = "ووٹر کی تفصیل";
            } else {
                this._household.Clear();
                // Falls back to the fixed message when the lookup gave no error text.
                this.Status = result.ErrorString ?? "اس شناختی کارڈ نمبر کا ووٹر نہیں ملا";
            }
            this.IsDetailCommandVisible = this._household.Count > 0;
            this.IsBusy = false;
        }

        /// <summary>
        /// Saves the voter as marked by this user now, and shows the card again with its new values.
        /// </summary>
        private void Save(VoterInfo voter) {
            // UB records which user marked the voter, and TS records when, in Unix milliseconds.
            voter.UB = Settings.Mobile;
            voter.TS = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            using (var unitOfWork = new UnitOfWork()) {
                unitOfWork.VotersInfoRepository.Update(voter);
            }
            // IndexOf compares by reference, since VoterInfo does not override Equals. A household
            // voter not yet appended gives -1, so nothing is redrawn. Assigning the same item at
            // its index raises a Replace, which redraws its card.
            var index = this.VoterList.IndexOf(voter);
            if (index >= 0) {
                this.VoterList[index] = voter;
            }
        }
    }
}
