using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            var viewModel = new LoginPageViewModel(UserDialogs.Instance, Navigation);
            BindingContext = viewModel;
            // The wizard's last stage signs in: the drawer becomes the main page.
            viewModel.Navigate = args => Application.Current.MainPage = new NavigationDrawer();
        }
    }
}
