/*
 * Checks the CNIC text. When it is well formed, the text is passed through OnNavigate to whatever
 * the page set as Navigate; otherwise an alert is shown.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;

using Acr.UserDialogs;
using Xamarin.Forms;

using Welritec.SCMS.Apps.Helpers;

namespace Welritec.SCMS.Apps.ViewModel {
    /// <summary>
    /// Takes a CNIC, 13 digits with or without its dashes (12345-1234567-1), and asks the page to
    /// show its result.
    /// </summary>
    public class SearchVoterViewModel : ViewModelBase {

        private string _cnic;
        public string CNIC {
            get {
                return this._cnic;
            }
            set {
                this.SetProperty(ref this._cnic, value);
            }
        }

        public ICommand SearchCommand { get; private set; }

        public SearchVoterViewModel(IUserDialogs dialogs, INavigation navigation) : base(dialogs, navigation) {
            this.SearchCommand = new Command(this.OnSearch);
        }

        private void OnSearch() {
            if (string.IsNullOrWhiteSpace(this.CNIC)) {
                Popup.Show("شناختی کارڈ نمبر درج کریں", "SCMS");
            } else if (!Regex.IsMatch(this.CNIC, @"^\d{5}-?\d{7}-?\d$")) {
                Popup.Show("شناختی کارڈ نمبر درست نہیں", "SCMS");
            } else {
                // The text goes on unchanged, dashes included.
                this.OnNavigate(this.CNIC);
            }
        }
    }
}
