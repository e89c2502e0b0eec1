/*
 * Sets up a search page whose view model is given the dialog service and this page's navigation,
 * and supplies the navigation callback that opens results for the entered CNIC or sends the user
 * to login.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchVoterView : ContentPage
    {
        private SearchVoterViewModel ViewModel;

        public SearchVoterView()
        {
            InitializeComponent();

            BindingContext = ViewModel = new SearchVoterViewModel(Acr.UserDialogs.UserDialogs.Instance, Navigation);

            btnSearch.SizeChanged += delegate
            {
                // Half the height gives fully rounded ends, e.g. a height of 40 gives radius 20.
                btnSearch.CornerRadius = Convert.ToInt32(btnSearch.Height / 2);
            };

            ViewModel.Navigate = args =>
            {
                if (Authentication.IsValidLogin())
                    Navigation.PushAsync(new SearchResultView(this.ViewModel.CNIC));
                else
                {
                    // Inserting login beneath this page and then popping leaves login on top and
                    // drops this page from the stack.
                    Navigation.InsertPageBefore(new LoginPage(), this);
                    Navigation.PopAsync();
                }
            };
        }
    }
}
