/*
 * Builds a search-results page in code, binds it to a view model made from the given value, and
 * runs that view model's search each time the page appears.
 */
using System;
using Acr.UserDialogs;
using Welritec.SCMS.Apps.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welritec.SCMS.Apps;
using Welritec.SCMS.Apps.Converter;
using Welritec.SCMS.Apps.Model;

namespace Welritec.SCMS.Apps.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultView : ContentPage
    {
        private SearchResultViewModel viewModel;
        private Button btnShowFamilyDetails;

        public SearchResultView(string cnic)
        {
            // Must run first, because it creates btnShowFamilyDetails, which the handler below
            // subscribes to.
            InitializeComponent();

            this.BindingContext = viewModel = new SearchResultViewModel(cnic, UserDialogs.Instance, this.Navigation); 
            btnShowFamilyDetails.SizeChanged += (sender, args) => {
                // Half the height gives fully rounded ends. For example, a height of 40 gives a
                // radius of 20.
                btnShowFamilyDetails.CornerRadius = Convert.ToInt32(btnShowFamilyDetails.Height / 2);
            };
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.PerformSearch();

        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var titleFontSize = new OnPlatform<double> { Android = 10d, iOS = 40d };
            resources.Add("TitleFontSize", titleFontSize);
            resources.Add("strToBool", new StringToBooleanConverter());
            resources.Add("byteToImage", new BytesToImageConverter());
            resources.Add("intToGender", new IntToGenderConverter());
            resources.Add("palToIsMemberConverter", new PartyAffiliationMemberConverter());
            resources.Add("enumToBoolean", new EnumToBooleanConverter());
            resources.Add("partyAffiliationToColorConverter", new PartyAffiliationToColorConverter());

            var selectedButton = new Style(typeof(Button));
            selectedButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#209c5d") });
            selectedButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#d9e5f3") });
            resources.Add("SelectedButton", selectedButton);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(0d, 0d, 5d, 0d) });
            resources.Add(labelStyle);

            var commButton = new Style(typeof(Button));
            commButton.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 0d });
            commButton.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 32d });
            commButton.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 32d });
            commButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 16 });
            commButton.Setters.Add(new Setter
            {
                Property = Button.FontSizeProperty,
                Value = new OnPlatform<double> { Android = titleFontSize, iOS = 16d }
            });
            commButton.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#0070e9") });
            commButton.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = Application.Current.Resources["FontAwesome"] });
            resources.Add("CommButton", commButton);

            this.SetBinding(Page.TitleProperty, "Status");
            this.SetBinding(Page.IsBusyProperty, "IsBusy");
            Resources = resources;

            var rootGrid = new Grid();

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var voterList = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            voterList.SetBinding(ListView.ItemsSourceProperty, "VoterList");

            voterList.ItemTemplate = ResultTemplate;
            contentLayout.Children.Add(voterList);

            btnShowFamilyDetails = new Button
            {
                Margin = new Thickness(10d),
                Padding = new Thickness(8d),
                BackgroundColor = Color.FromHex("#209c5d"),
                FontFamily = (string)Application.Current.Resources["FontNastaleeq"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                Text = "خاندان کی تفصیل دیکھیں",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            btnShowFamilyDetails.SetBinding(Button.CommandProperty, "SeeDetailCommand");
            btnShowFamilyDetails.SetBinding(VisualElement.IsVisibleProperty, "IsDetailCommandVisible");
            contentLayout.Children.Add(btnShowFamilyDetails);

            rootGrid.Children.Add(contentLayout);

            var busyIndicator = new ActivityIndicator
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#209c5d")
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            rootGrid.Children.Add(busyIndicator);

            Content = rootGrid;
        }
    }
}
