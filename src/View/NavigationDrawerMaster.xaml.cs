/*
 * A menu page that exposes its view model as ViewModel, so NavigationDrawer can watch
 * SelectedPage; the same instance is the page's BindingContext.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationDrawerMaster : ContentPage
    {
        public NavigationDrawerMasterViewModel ViewModel { get; }

        public NavigationDrawerMaster()
        {
            InitializeComponent();
            BindingContext = ViewModel = new NavigationDrawerMasterViewModel(UserDialogs.Instance, Navigation);
        }
    }
}
