/*
 * Runs a login wizard that moves through phone entry, PIN verification, user name entry and
 * constituency selection. Commands bound from the view call the Authentication and GeoLocationAPI
 * helpers, and on success step EnumCurrentLoginStage forward by adding to the enum, so the stages
 * must be consecutive values in wizard order. PIN verification sends the typed PIN joined to a
 * portion returned by phone authentication, so phone authentication has to succeed first.
 * Constituencies are fetched into a cache and filtered by AccessLevel. The chosen one is posted to
 * the server, and AccessLevel is stored in Settings before the view model navigates on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

using Acr.UserDialogs;

using Welritec.SCMS.Apps;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;

namespace Welritec.SCMS.Apps.ViewModel {
    internal class LoginPageViewModel : ViewModelBase {

        #region Bindable Proper

        /// <summary>
        /// Geolocation type used to filter the cached locations into Constituencies; the
        /// constructor starts it from the byte stored in Settings.GeoLocationType.
        /// </summary>
        private GeolocationTypes _geoLocAccessLevel;
        public GeolocationTypes AccessLevel {
            get {
                return this._geoLocAccessLevel;
            }
            set {
                SetProperty(ref _geoLocAccessLevel, value);
            }
        }

        /// <summary>
        /// Server-returned part of the PIN, kept from OnInitializePhoneAuthenticate and appended
        /// after the typed Pin when verifying; it stays null until phone authentication succeeds.
        /// </summary>
        private string _appPreservedPinPortion;
        private LoginWizardStage _enumCurrentLoginStage;
        private GeolocationDTO _constituency;
        private string _prompt;
        private string _userName;
        private string _mobile;
        private string _pin;
        private ObservableCollection<GeolocationDTO> _constituencies;

        private User _user = new User("", "", -1);

        #endregion

        #region xaml ref properties

        public LoginWizardStage EnumCurrentLoginStage
        {
            get
            {
                return _enumCurrentLoginStage;
            }
            set
            {
                SetProperty(ref _enumCurrentLoginStage, value);
            }
        }

        public GeolocationDTO Constituency {
            get {
                return this._constituency;
            }
            set {
                this.SetProperty(ref this._constituency, value);
            }
        }

        public String Prompt
        {
            get
            {
                return _prompt;
            }
            set
            {
                SetProperty(ref _prompt, value);
            }
        }

        public String UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                SetProperty(ref _userName, value);
            }
        }

        public String Mobile
        {
            get
            {
                return _mobile;
            }
            set
            {
                SetProperty(ref _mobile, value);
            }
        }

        public String Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                SetProperty(ref _pin, value);
            }
        }

        public ObservableCollection<GeolocationDTO> Constituencies
        {
            get
            {
                return _constituencies;
            }
            set
            {
                SetProperty(ref _constituencies, value);
            }
        }

        #endregion

        #region xaml commands bindables
        public ICommand InitializePhoneAuthenticateCommand{ get; private set; }
        public ICommand InitializePinVerifyCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand SaveUserNameCommand { get; private set; }
        public ICommand NavigateNextCommand { get; private set; }
        public ICommand ChangeAccessLevelCommand { get; private set; }

        #endregion

        /// <summary>
        /// Every location from the last successful load, of all types, so a change of access level
        /// can refilter without fetching again.
        /// </summary>
        public List<GeolocationDTO> _cachedGeoLocations;

        #region constructors
        public LoginPageViewModel(IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {
            // The wizard always starts at phone verification; later stages are reached only by
            // adding to or subtracting from this value.
            EnumCurrentLoginStage = LoginWizardStage.PhoneVerification;

            this.InitializePhoneAuthenticateCommand = new Command(this.OnInitializePhoneAuthenticate);
            this.InitializePinVerifyCommand = new Command(this.OnInitializePinVerifyCommand);
            this.BackCommand = new Command(this.OnBackCommand);
            this.SaveUserNameCommand = new Command(this.OnSaveUserNameCommand);
            this.ChangeAccessLevelCommand = new Command<Object>(this.OnChangeAccessLevel);
            this.NavigateNextCommand = new Command(this.OnNavigateNext);

            this.Constituencies = new ObservableCollection<GeolocationDTO>();
            this._cachedGeoLocations = new List<GeolocationDTO>();

            // Prefills from stored settings, so a returning user sees earlier values.
            this.UserName = Settings.UserName;
            this.Mobile = Settings.Mobile;
            this.AccessLevel = (GeolocationTypes)Settings.GeoLocationType;
        }
        #endregion

        /// <summary>
        /// Declared async void, so callers continue before the load finishes. On a failed fetch it
        /// shows the error and leaves the cache, list and selection unchanged. When the filtered
        /// list is non-empty, it selects the user's saved geolocation if the server returns one,
        /// else the first filtered entry.
        /// </summary>
        private async void LoadConstituencyList() {
            this.IsBusy = true;
            ApiResult<IEnumerable<GeolocationDTO>> result = await GeoLocationAPI.GetNationalConstituencyList();

            if (result.Status != ApiStatus.Ok) {
                Popup.Show(result.ErrorString, "SCMS");
                this.IsBusy = false;
                return;
            }

            // The cache keeps all types; only the filtered subset goes into the bound collection.
            this._cachedGeoLocations = result.Result.ToList<GeolocationDTO>();
            this.Constituencies.Clear();
            this._cachedGeoLocations.Where(g => g.Type == this.AccessLevel).ToList().ForEach(this.Constituencies.Add);

            if (this.Constituencies.Count > 0) {
                var userGeoLocation = await GeoLocationAPI.GetUserGeoLocation();
                if (userGeoLocation.Result != null) {
                    // Find searches the whole result, not the filtered list, so the selection may
                    // differ in type from AccessLevel; if no Id matches, Constituency becomes null
                    // and OnNavigateNext will prompt.
                    this.Constituency = result.Result.ToList<GeolocationDTO>().Find(x => x.Id == userGeoLocation.Result.Id);
                } else {
                    this.Constituency = this.Constituencies[0];
                }
            }

            this.IsBusy = false;
            Log.Trace(true);
        }

        /// <summary>
        /// Starts phone authentication for the bound Mobile; on Ok it keeps the returned PIN
        /// portion and moves one stage forward, otherwise it shows the result in a popup.
        /// </summary>
        private async void OnInitializePhoneAuthenticate() {

            this.IsBusy = true;

            ApiResult<String> result = await Authentication.InitPhoneAuth(Mobile);

            this.IsBusy = false;

            if (result.Status == ApiStatus.Ok) {
                this._appPreservedPinPortion = result.Result;
                EnumCurrentLoginStage = EnumCurrentLoginStage + 1;
            } else {
                Popup.Show<String>(result, "SCMS");
            }

            Log.Trace(true);
        }

        /// <summary>
        /// Verifies against Settings.Mobile rather than the bound Mobile property. Success needs
        /// both an Ok status and a true result; then the wizard moves one stage forward.
        /// </summary>
        private async void OnInitializePinVerifyCommand() {
            this.IsBusy = true;

            ApiResult<Boolean> result = await Authentication.VerifyPhone(Settings.Mobile, this.Pin + this._appPreservedPinPortion);
            this.IsBusy = false;

            if (result.Status == ApiStatus.Ok && result.Result) {
                EnumCurrentLoginStage = EnumCurrentLoginStage + 1;
                // A user name already in Settings skips the user name stage with a second step
                // forward, and the constituency list starts loading.
                if (Settings.UserName != "") {
                    EnumCurrentLoginStage = EnumCurrentLoginStage + 1;
                    this.LoadConstituencyList();
                }
            } else {
                Popup.Show<Boolean>(result, "SCMS");
            }

            Log.Trace(true);
        }

        /// <summary>
        /// Steps one stage back by enum arithmetic; IsBusy is set and cleared around a synchronous
        /// change.
        /// </summary>
        private void OnBackCommand() {
            this.IsBusy = true;
            EnumCurrentLoginStage = EnumCurrentLoginStage - 1;
            this.IsBusy = false;
            Log.Trace(true);
        }

        /// <summary>
        /// Saves the user name on the server; on success advances to the next stage and starts
        /// loading constituencies.
        /// </summary>
        private async void OnSaveUserNameCommand() {
            this.IsBusy = true;

            ApiResult<Boolean> result = await Authentication.SetUserName(this.UserName);
            this.IsBusy = false;

            if (result.Status == ApiStatus.Ok && result.Result) {
                EnumCurrentLoginStage = EnumCurrentLoginStage + 1;
                this.LoadConstituencyList();
            } else {
                Popup.Show<Boolean>(result, "SCMS");
            }

            Log.Trace(true);
        }

        /// <summary>
        /// The command parameter must be a boxed GeolocationTypes value, or the cast below throws
        /// InvalidCastException.
        /// </summary>
        private void OnChangeAccessLevel(Object type) {
            // With an empty cache a load is started but not awaited, so the filtering below runs
            // before it completes.
            if (this._cachedGeoLocations.Count == 0) {
                this.LoadConstituencyList();
            }
            this.AccessLevel = (GeolocationTypes)type;
            this.Constituencies.Clear();
            this._cachedGeoLocations.Where(g => g.Type == this.AccessLevel).ToList().ForEach(this.Constituencies.Add);
            Log.Trace(true);
        }

        /// <summary>
        /// Requires a selected constituency; without one it shows a prompt and returns without any
        /// server call.
        /// </summary>
        private async void OnNavigateNext() {

            if (this.Constituency == null) {
                Popup.Show("فہرست سے حلقے کا یا پی پی انتخاب کریں", "SCMS");
                Log.Trace(true);
                return;
            }

            this.IsBusy = true;

            // Sends both the Id and the Code of the selection.
            var result = await GeoLocationAPI.UpdateUserGeoLocation(this.Constituency.Id, this.Constituency.Code);
            this.IsBusy = false;

            if (result.Status == ApiStatus.Ok) {
                // The access level is stored as a byte only after the server accepts the update,
                // so the next constructor restores it.
                Settings.GeoLocationType = (byte)this.AccessLevel;
                this.OnNavigate(true);
            } else {
                Popup.Show<Boolean>(result, "SCMS");
            }
            
            Log.Trace(true);
        }
    }
}
