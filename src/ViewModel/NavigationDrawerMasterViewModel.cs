/*
 * Supplies the navigation drawer: a fixed list of menu items, each with an Id, icon glyph, title
 * and target view type, plus the user name and a version label read from Settings. The first item
 * is selected when the view model is built.
 */
using System;
using System.Collections.ObjectModel;

using Acr.UserDialogs;
using Xamarin.Forms;

using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.View;

namespace Welritec.SCMS.Apps.ViewModel {
    public class NavigationDrawerMasterViewModel : ViewModelBase {

        #region bindable props

        private String _userName;
        public String UserName {
            get {
                return this._userName;
            }
            set {
                this.SetProperty(ref _userName, value);
            }
        }

        private String _versionString;
        public String VersionString {
            get {
                return this._versionString;
            }
            set {
                this.SetProperty(ref _versionString, value);
            }
        }

        public ObservableCollection<NavigationDrawerMenuItem> MenuItems { get; set; }


        private NavigationDrawerMenuItem _selectedPage;
        public NavigationDrawerMenuItem SelectedPage {
            get {
                return this._selectedPage;
            }
            set {
                this.SetProperty(ref _selectedPage, value);
            }
        }

        #endregion

        public NavigationDrawerMasterViewModel(IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {

            // Items with Id 1 to 3 carry the view type to open; Logout has Id 0 and is the only
            // item without a TargetType.
            this.MenuItems = new ObservableCollection<NavigationDrawerMenuItem>(new[] {
                new NavigationDrawerMenuItem { Id = 1, Icon = "\uf2bb", Title = "Voter Search", TargetType = typeof(SearchVoterView) },
                new NavigationDrawerMenuItem { Id = 2, Icon = "\uf0c0", Title = "Marked Voters", TargetType = typeof(MarkedVotersView) },
                new NavigationDrawerMenuItem { Id = 3, Icon = "\uf0ec", Title = "Offline Data", TargetType = typeof(OfflineDataView) },
                new NavigationDrawerMenuItem { Id = 0, Icon = "\uf0a8", Title = "Logout" },
            });

            // The drawer starts on the first item, Voter Search.
            this.SelectedPage = this.MenuItems[0];

            this.UserName = Settings.UserName;
            // The stored version string is shown after a "Version: " prefix.
            this.VersionString = $"Version: {Settings.VersionString}";
        }
    }
}
