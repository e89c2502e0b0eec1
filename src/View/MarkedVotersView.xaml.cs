/*
 * Shows the marked voters from MarkedVotersViewModel and reloads them each time the page appears.
 * Choosing a voter opens that voter's search result.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkedVotersView : ContentPage
    {
        private readonly MarkedVotersViewModel viewModel;

        public MarkedVotersView()
        {
            InitializeComponent();
            // BindingContext and the field share one instance, so the bindings and OnAppearing
            // work on the same data.
            BindingContext = viewModel = new MarkedVotersViewModel(UserDialogs.Instance, Navigation);
            // A chosen voter opens its search result; a cleared selection opens nothing.
            viewModel.Navigate = args =>
            {
                if (args is VoterInfo voter)
                    Navigation.PushAsync(new SearchResultView(voter.Id.ToString()));
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.OnLoadMarkedVoters();
        }
    }
}
