/*
 * Binds the page to the view model that OfflineDataViewModel.Create builds from the shared dialogs
 * and this page's Navigation.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineDataView : ContentPage
    {
        public OfflineDataView()
        {
            InitializeComponent();
            BindingContext = OfflineDataViewModel.Create(UserDialogs.Instance, Navigation);
        }
    }
}
