/*
 * Builds the home page entirely in code: a header with logo, title and a hidden motto frame, a
 * scrollable body holding the language picker and the daily-report buttons, a demo countdown
 * panel, and a footer with two date labels. Two factory helpers create the radio buttons and
 * report buttons and attach each kind to a single shared handler. The other helpers look up
 * app-wide styles and colors and localized strings. The emergency message appears only while the
 * daily report panel is hidden, through an inverted visibility binding.
 */
using Lorveza.Com.THS.Converters;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Holds the page itself so the main grid can bind its width request to the page's Width.
        /// </summary>
        ContentPage ThisPage;
        ToolbarItem ProfileToolBarItem;
        Frame MotoTextFrame;
        StackLayout LanguagePanel;
        /// <summary>
        /// Somali and Tigrinya are created with isVisible false, so only three language choices
        /// show at first.
        /// </summary>
        RadioButton omLanguage, amLanguage, enLanguage, soLanguage, tiLanguage;
        Button ChooseLanguageButton;
        StackLayout DailyReportPanel;
        Frame SinceLastDailyReportPanel;
        Label SinceLastDailyReportLabel, NextDailyReportLabel;
        StackLayout DemoCountDownPanel;
        Label DemoCountDownLabel;
        Label JulianDateLabel, GregorianDateLabel;

        /// <summary>
        /// Every panel starts hidden, and the body scroll view and the demo countdown panel share
        /// grid row 2, so the page relies on toggling their visibility.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("BooleanInvertConverter", new BooleanInvertConverter());

            ThisPage = this;

            ProfileToolBarItem = new ToolbarItem();
            ProfileToolBarItem.Clicked += Profile_Clicked;
            ToolbarItems.Add(ProfileToolBarItem);

            var rootLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainGrid.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", BindingMode.OneWay, source: ThisPage));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });

            // Header: logo, title and motto
            var headerLayout = new StackLayout
            {
                Padding = new Thickness(0, 3),
                BackgroundColor = Color.FromRgb(254, 254, 254),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(headerLayout, 0);

            var logoImage = new Image
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFit,
                HeightRequest = 72,
                VerticalOptions = LayoutOptions.Start
            };
            if (Device.RuntimePlatform == Device.Android)
                logoImage.Source = "icon.png";
            else if (Device.RuntimePlatform == Device.UWP)
                logoImage.Source = "Assets/Icons/icon.png";
            headerLayout.Children.Add(logoImage);

            var titleText = new FormattedString();
            titleText.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, FontSize = 20, Text = "Fayyaa Ko" });
            titleText.Spans.Add(new Span { Text = "\n" });
            titleText.Spans.Add(new Span { FontSize = 13, ForegroundColor = Color.SteelBlue, Text = "Version 21.9.100" });
            var titleLabel = new Label
            {
                Margin = new Thickness(12, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FromAppResources<Style>("SmallTextLabelFontStyle"),
                FormattedText = titleText
            };
            headerLayout.Children.Add(titleLabel);

            var mottoText = new FormattedString();
            mottoText.Spans.Add(new Span { Text = "Tamsaasa KOVIID-19 Waliin Yaa Ittisnnu!" });
            mottoText.Spans.Add(new Span { Text = "\n" });
            mottoText.Spans.Add(new Span { Text = "የኮቪድ-19ን መስፋፋት በጋራ እንከላከል!" });
            mottoText.Spans.Add(new Span { Text = "\n" });
            mottoText.Spans.Add(new Span { Text = "Let Us Stop the Spread of COVID-19!" });
            var mottoLabel = new Label
            {
                FontSize = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = mottoText
            };
            MotoTextFrame = new Frame
            {
                Margin = new Thickness(12),
                Padding = new Thickness(12),
                BackgroundColor = Color.Azure,
                BorderColor = Color.FromRgb(213, 134, 0),
                CornerRadius = 9,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Content = mottoLabel
            };
            headerLayout.Children.Add(MotoTextFrame);
            mainGrid.Children.Add(headerLayout);

            var separator = new BoxView
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Gainsboro,
                HeightRequest = 2,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(separator, 1);
            mainGrid.Children.Add(separator);

            // Scrollable body
            var bodyScrollView = new ScrollView();
            Grid.SetRow(bodyScrollView, 2);
            var bodyLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            // Language selection
            LanguagePanel = new StackLayout
            {
                Margin = new Thickness(12, 6),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };
            var languageOptions = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            omLanguage = CreateLanguageRadioButton("omLanguage", "ChooseAfanOromo", true);
            amLanguage = CreateLanguageRadioButton("amLanguage", "ChooseAmharic", true);
            enLanguage = CreateLanguageRadioButton("enLanguage", "ChooseEnglish", true);
            soLanguage = CreateLanguageRadioButton("soLanguage", "ChooseSomali", false);
            tiLanguage = CreateLanguageRadioButton("tiLanguage", "ChooseTigrinya", false);
            languageOptions.Children.Add(omLanguage);
            languageOptions.Children.Add(amLanguage);
            languageOptions.Children.Add(enLanguage);
            languageOptions.Children.Add(soLanguage);
            languageOptions.Children.Add(tiLanguage);
            LanguagePanel.Children.Add(languageOptions);

            ChooseLanguageButton = new Button
            {
                Margin = new Thickness(0, 18),
                Padding = new Thickness(12),
                BackgroundColor = FromAppResources<Color>("Primary"),
                CornerRadius = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Localized("ProceedToEnrol"),
                TextColor = Color.White
            };
            ChooseLanguageButton.Clicked += ChooseLanguageButton_Clicked;
            LanguagePanel.Children.Add(ChooseLanguageButton);
            bodyLayout.Children.Add(LanguagePanel);

            DailyReportPanel = new StackLayout
            {
                Padding = new Thickness(6),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };

            // Time since last daily report
            SinceLastDailyReportPanel = new Frame
            {
                Margin = new Thickness(6),
                Padding = new Thickness(6, 12),
                BackgroundColor = Color.RoyalBlue,
                BorderColor = Color.Gray,
                CornerRadius = 9,
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start
            };
            var sinceLastReportLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill };

            SinceLastDailyReportLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FromAppResources<Style>("SmallTextLabelFontStyle"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            sinceLastReportLayout.Children.Add(SinceLastDailyReportLabel);

            NextDailyReportLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Aqua,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            sinceLastReportLayout.Children.Add(NextDailyReportLabel);

            var touchHereSpan = new Span
            {
                Text = Localized("TouchHere"),
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline
            };
            var emergencyTap = new TapGestureRecognizer();
            emergencyTap.Tapped += EmergencyReport_Tapped;
            touchHereSpan.GestureRecognizers.Add(emergencyTap);

            var emergencyText = new FormattedString();
            emergencyText.Spans.Add(new Span { Text = Localized("DailyReportEmergencyMessage") });
            emergencyText.Spans.Add(new Span { Text = "\n" });
            emergencyText.Spans.Add(touchHereSpan);

            var emergencyLabel = new Label
            {
                Margin = new Thickness(0, 6),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FromAppResources<Style>("SmallerTextLabelFontStyle"),
                TextColor = Color.Yellow,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FormattedText = emergencyText
            };
            emergencyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible",
                converter: (IValueConverter)Resources["BooleanInvertConverter"], source: DailyReportPanel));
            sinceLastReportLayout.Children.Add(emergencyLabel);

            SinceLastDailyReportPanel.Content = sinceLastReportLayout;
            bodyLayout.Children.Add(SinceLastDailyReportPanel);

            // Daily report
            var howDoYouFeelLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Localized("DailyReportHowDoYouFeelToday")
            };
            DailyReportPanel.Children.Add(howDoYouFeelLabel);
            DailyReportPanel.Children.Add(CreateDailyReportButton(Color.SeaGreen, "1", "DailyReportFeelingAlright"));
            DailyReportPanel.Children.Add(CreateDailyReportButton(Color.DarkOrange, "2", "DailyReportFeelingUnWell"));
            DailyReportPanel.Children.Add(CreateDailyReportButton(Color.Tomato, "3", "DailyReportFeelingUnWellAndNeedHelp"));
            bodyLayout.Children.Add(DailyReportPanel);

            bodyScrollView.Content = bodyLayout;
            mainGrid.Children.Add(bodyScrollView);

            // Demo countdown
            DemoCountDownPanel = new StackLayout
            {
                Padding = new Thickness(6, 48),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(DemoCountDownPanel, 2);

            DemoCountDownLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Crimson,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            DemoCountDownPanel.Children.Add(DemoCountDownLabel);

            var demoNoticeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "The countdown is to show start of installation and not part of the App.",
                TextColor = FromAppResources<Color>("AlsavanBlue"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            DemoCountDownPanel.Children.Add(demoNoticeLabel);
            mainGrid.Children.Add(DemoCountDownPanel);

            // Footer with local date and time
            var footerLayout = new StackLayout
            {
                Margin = new Thickness(6, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(footerLayout, 4);

            JulianDateLabel = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 11,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Purple
            };
            footerLayout.Children.Add(JulianDateLabel);

            GregorianDateLabel = new Label
            {
                Margin = new Thickness(0, 3, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Purple
            };
            footerLayout.Children.Add(GregorianDateLabel);
            mainGrid.Children.Add(footerLayout);

            rootLayout.Children.Add(mainGrid);
            Content = rootLayout;
        }

        private RadioButton CreateLanguageRadioButton(string tag, string resourceKey, bool isVisible)
        {
            var radioButton = new RadioButton
            {
                Padding = new Thickness(12, 6),
                BackgroundColor = Color.PowderBlue,
                Content = Localized(resourceKey),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(RadioButton)),
                GroupName = "UiLanguage",
                IsVisible = isVisible,
                TextColor = Color.Black
            };
            // The tag is the only thing that tells these buttons apart, because they all share one
            // CheckedChanged handler.
            radioButton.SetValue(CustomTag.TagProperty, tag);
            // All buttons share the "UiLanguage" group, so checking one unchecks the others and
            // the handler runs for both changes.
            radioButton.CheckedChanged += OnLangUiRadioButtonChanged;
            return radioButton;
        }

        private Button CreateDailyReportButton(Color backgroundColor, string commandParameter, string resourceKey)
        {
            var button = new Button
            {
                Margin = new Thickness(0, 6),
                BackgroundColor = backgroundColor,
                CommandParameter = commandParameter,
                CornerRadius = 12,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                Text = Localized(resourceKey),
                TextColor = Color.White
            };
            // Buttons share one handler and differ only by CommandParameter.
            button.Clicked += OnDailyReportButton_Clicked;
            return button;
        }

        private static T FromAppResources<T>(string key)
        {
            // Throws if the key is missing or the resource is not of type T.
            return (T)Application.Current.Resources[key];
        }

        private static string Localized(string resourceKey)
        {
            // A null service provider is passed to ProvideValue, and the result is cast to string.
            return (string)new StringExtension { ResourceKey = resourceKey }.ProvideValue(null);
        }
    }
}
