using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welritec.SCMS.Apps.View
{
    using View = Xamarin.Forms.View;

    public partial class SearchResultView : ContentPage
    {
        /// <summary>
        /// A new DataTemplate is built on every read, and the list calls CreateResultCell once for
        /// each cell it realizes. So every card gets its own views, bindings and converter lookups.
        /// </summary>
        protected DataTemplate ResultTemplate => new DataTemplate(CreateResultCell);

        ViewCell CreateResultCell()
        {
            // These are looked up once per cell and shared by all the bindings below. A null
            // converter means the bound raw value is shown without conversion.
            var byteToImage = FindResource<IValueConverter>("byteToImage");
            var palToIsMember = FindResource<IValueConverter>("palToIsMemberConverter");
            var intToGender = FindResource<IValueConverter>("intToGender");
            var strToBool = FindResource<IValueConverter>("strToBool");
            var urduStyle = FindResource<Style>("UrduLabelStyle");

            var photo = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1.5,
                HeightRequest = 56,
            };
            // Column 1 is the star-width column, so the name image fills the space beside the
            // fixed 32-wide column 0.
            Grid.SetColumn(photo, 1);
            // The name is bound through byteToImage, so it is rendered as an image from the bound
            // data rather than as text.
            photo.SetBinding(Image.SourceProperty, new Binding("Name", converter: byteToImage));

            var memberStar = new Label
            {
                Text = "\uF005",
                WidthRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Goldenrod,
                FontFamily = FindResource<string>("FontAwesome"),
            };
            // The star shows only when the converter maps "PAL" to true.
            memberStar.SetBinding(VisualElement.IsVisibleProperty, new Binding("PAL", converter: palToIsMember));

            var header = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 32 },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                Children = { photo, memberStar },
            };

            var fatherName = new Image
            {
                Margin = new Thickness(10, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                Scale = 1.2,
                VerticalOptions = LayoutOptions.Center,
            };
            fatherName.SetBinding(Image.SourceProperty, new Binding("FName", converter: byteToImage));

            var idNumber = new Label { TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            idNumber.SetBinding(Label.TextProperty, "Id");

            var householdCaption = FieldCaption(" گھرانا نمبر :", urduStyle);
            householdCaption.Margin = new Thickness(5, 0, 5, 0);

            var genderValue = Column(new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                Style = urduStyle,
                VerticalOptions = LayoutOptions.Center,
            }, 2);
            genderValue.SetBinding(Label.TextProperty, new Binding("G", converter: intToGender));

            var unionCouncil = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                Style = urduStyle,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
            };
            unionCouncil.SetBinding(Label.TextProperty, "UC");

            var addressImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            addressImage.SetBinding(Image.SourceProperty, new Binding("Adrress", converter: byteToImage));

            var pollingStation = new Label { Style = urduStyle, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            pollingStation.SetBinding(Label.TextProperty, "PS");

            var contactButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    CommandButton("\uF095", "DialCommand"),
                    CommandButton("\uF0E0", "MessageCommand"),
                    CommandButton("\uF27A", "WhatsAppMessageCommand"),
                },
            };
            // Only the call, text and message buttons are hidden when "P" converts to false. The
            // update button sits outside this layout, so it stays visible and a number can still
            // be added.
            contactButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("P", converter: strToBool));

            var layout = new StackLayout
            {
                Padding = 8,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    header,
                    Divider(),
                    Row(fatherName, new Label
                    {
                        LineBreakMode = LineBreakMode.NoWrap,
                        Style = urduStyle,
                        Text = "والد/شوہر کا نام:",
                        VerticalOptions = LayoutOptions.Center,
                    }),
                    Divider(),
                    Row(idNumber, new Label { Style = urduStyle, Text = "شناختی کارڈ نمبر:", VerticalOptions = LayoutOptions.Center }),
                    Divider(),
                    Columns(
                        Row(ValueLabel("GNo"), householdCaption),
                        Row(ValueLabel("SNo"), FieldCaption("سلسلہ نمبر:", urduStyle)),
                        GridLength.Star, GridLength.Star),
                    Divider(),
                    Columns(
                        Row(ValueLabel("Age"), Column(FieldCaption(" عمر:", urduStyle), 1)),
                        Row(genderValue, Column(FieldCaption("جنس:", urduStyle), 3)),
                        GridLength.Star, GridLength.Star),
                    Divider(),
                    Columns(
                        Row(unionCouncil, Column(FieldCaption(" یو سی:", urduStyle), 1)),
                        Row(Column(ValueLabel("BCode"), 2), Column(FieldCaption("بلاک کوڈ:", urduStyle), 3)),
                        GridLength.Star, GridLength.Star),
                    Divider(),
                    Columns(
                        addressImage,
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.End,
                            LineBreakMode = LineBreakMode.NoWrap,
                            Style = urduStyle,
                            Text = "پتہ:",
                            VerticalOptions = LayoutOptions.Center,
                        },
                        GridLength.Star, GridLength.Auto),
                    Divider(),
                    Row(pollingStation, new Label { Style = urduStyle, Text = "پولنگ سٹیشن:", VerticalOptions = LayoutOptions.Center }),
                    Divider(),
                    Columns(
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { contactButtons, CommandButton("\uF044", "UpdatePhoneCommand") },
                        },
                        Row(ValueLabel("P"), new Label { Style = urduStyle, Text = "موبائل نمبر:", VerticalOptions = LayoutOptions.Center }),
                        GridLength.Star, GridLength.Auto),
                    Divider(),
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            PartyFrame("  مخالف  ", "3", "PartyAffiliationAgainstCommand"),
                            PartyFrame("  تحریک انصاف  ", "1", "PartyAffiliationProCommand"),
                        },
                    },
                    new BoxView
                    {
                        BackgroundColor = Color.FromRgb(32, 156, 93),
                        HeightRequest = 2,
                        HorizontalOptions = LayoutOptions.Fill,
                    },
                },
            };

            // The whole card is wrapped in a single ViewCell. Its BindingContext is the voter item
            // the list assigns.
            return new ViewCell { View = layout };
        }

        Button CommandButton(string glyph, string command)
        {
            var button = new Button
            {
                Style = FindResource<Style>("CommButton"),
                Text = glyph,
                VerticalOptions = LayoutOptions.Center,
            };
            // The cell's BindingContext is the voter item, so the command has to be reached
            // through the page ("source: this") and its view model's BindingContext. Binding the
            // command path directly would look for it on the voter instead.
            button.SetBinding(Button.CommandProperty, new Binding($"BindingContext.{command}", source: this));
            // "." passes the voter item of this cell as the parameter, which tells the shared page
            // command which voter was acted on.
            button.SetBinding(Button.CommandParameterProperty, ".");
            return button;
        }

        Frame PartyFrame(string text, string affiliation, string command)
        {
            var tap = new TapGestureRecognizer();
            // This uses the same routing as CommandButton. The command comes from the page's
            // BindingContext, and the tapped card's voter item is the parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding($"BindingContext.{command}", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = FindResource<Style>("UrduLabelStyle"),
                Text = text,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
            };
            // The tap is attached to the label, not the frame, so only the label area inside the
            // rounded frame responds.
            label.GestureRecognizers.Add(tap);

            var frame = new Frame
            {
                Padding = 2,
                CornerRadius = 20,
                HeightRequest = 40,
                WidthRequest = 88,
                Content = label,
            };
            // Both frames bind to the same "PA" value. The converter parameter ("3" or "1") is
            // what differs, so each frame can colour itself by how PA compares to its own
            // affiliation code.
            frame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("PA", BindingMode.OneWay, FindResource<IValueConverter>("partyAffiliationToColorConverter"), affiliation));
            return frame;
        }

        /// <summary>
        /// This binds the label's text to the given property path on the voter item. An empty or
        /// missing value shows an empty label.
        /// </summary>
        static Label ValueLabel(string path)
        {
            var label = new Label
            {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        static Label FieldCaption(string text, Style style) => new Label
        {
            HorizontalTextAlignment = TextAlignment.End,
            LineBreakMode = LineBreakMode.NoWrap,
            Style = style,
            Text = text,
            VerticalOptions = LayoutOptions.Center,
        };

        /// <summary>
        /// The value comes first and the caption second, and the row is pushed to the end. This
        /// places each Urdu caption at the right edge with its value to its left.
        /// </summary>
        static StackLayout Row(View value, View caption) => new StackLayout
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Orientation = StackOrientation.Horizontal,
            Children = { value, caption },
        };

        /// <summary>
        /// Only the right view is moved to column 1. The left view keeps whatever column it already
        /// has, which is 0 unless set earlier.
        /// </summary>
        static Grid Columns(View left, View right, GridLength leftWidth, GridLength rightWidth)
        {
            Grid.SetColumn(right, 1);
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = leftWidth },
                    new ColumnDefinition { Width = rightWidth },
                },
                Children = { left, right },
            };
        }

        /// <summary>
        /// This returns the same view so the column can be set inline inside an initializer. The
        /// attached property only has an effect when the view's parent is a Grid.
        /// </summary>
        static T Column<T>(T view, int column) where T : BindableObject
        {
            Grid.SetColumn(view, column);
            return view;
        }

        static BoxView Divider() => new BoxView
        {
            BackgroundColor = Color.DarkGray,
            HeightRequest = 1,
            HorizontalOptions = LayoutOptions.Fill,
        };

        /// <summary>
        /// Page resources are searched first, then application resources, so a page-level key
        /// shadows an app-level one. A missing key yields default(T), which is null for converters
        /// and styles. A value of the wrong type makes the cast throw.
        /// </summary>
        T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
