namespace Lorveza.Com.THS.Views
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Lorveza.Com.THS.Behaviors;
    using Lorveza.Com.THS.Services;
    using Lorveza.Com.THS.ViewModels;
    using Lorveza.Com.THS.Extensions;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CliniciansDashBoardPage : TabbedPage
    {
        DatabaseService databaseServer;

        public CliniciansDashBoardPage()
        {
            InitializeComponent();
            databaseServer = DependencyService.Get<DatabaseService>();
        }

        /// <summary>
        /// async void because OnAppearing is an override; an exception after an await is not caught
        /// by the caller and escapes to the synchronization context. The whole load runs again
        /// every time the page reappears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Zero placeholders are bound before the network call so the page has values to
            // display while the request is awaiting.
            BindingContext = new UserCliniciansList
            { // populate progress bar content
                TotalCountInGroup = "0",
                TotalCountInGroupInPercent = "0%",
                PreRegisteredListCount = "0",
                SignedinListCount = "0",
                TriagedListCount = "0",
                ConcludedListCount = "0"
            };

            var (response, statusCode, message) = 
                await RestProxy.GetMonthlyTrafficAsync();

            switch (statusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    // The message arrives encrypted; only on OK is it decrypted and turned into
                    // the daily workflow record.
                    string strMessage = StringEncrptyDecrypt.Decrypt(message);

                    // The record is read back from the database only after the insert reports
                    // success, so the displayed counts come from the stored copy rather than the
                    // raw response.
                    if (await databaseServer.TryToInsertDailyWorkflow(
                        JsonService.DeserializeDailyWorkflow(strMessage))
                        == TryToExecute.IsTrue)
                    {
                        var dailyWorkflow = await databaseServer.GetDailyWorkflow();

                        // ConcludedListCount is the number of users returned with symptoms
                        // included, not a value from the daily workflow.
                        var usersListSymptomIncluded =
                            await DependencyService.Get<IUsersListService>()
                            .GetUsersListWithSymptomIncluded(true);

                        BindingContext = new UserCliniciansList
                        {
                            TotalCountInGroup = dailyWorkflow.TotalCountInGroup,
                            TotalCountInGroupInPercent =
                            dailyWorkflow.TotalCountInGroupInPercent,

                            PreRegisteredListCount = dailyWorkflow.PreRegisteredListCount,
                            SignedinListCount = dailyWorkflow.SignedinListCount,
                            TriagedListCount = dailyWorkflow.TriagedListCount,
                            ConcludedListCount = usersListSymptomIncluded.Count.ToString()
                        };

                        // This second assignment replaces the first one, so TotalCountInGroup and
                        // TotalCountInGroupInPercent end up unset here; the progress bar below is
                        // the only place the percentage is shown.
                        BindingContext = new UserCliniciansList
                        {
                            PreRegisteredListCount = dailyWorkflow.PreRegisteredListCount,
                            SignedinListCount = dailyWorkflow.SignedinListCount,
                            TriagedListCount = dailyWorkflow.TriagedListCount,
                            ConcludedListCount = usersListSymptomIncluded.Count.ToString()
                        };

                        // The percent string is parsed after stripping "%", then divided by 100
                        // because ProgressBar takes 0..1; "45%" gives 0.45. Parsing throws on text
                        // like "-" or an empty string, and the culture's decimal separator
                        // applies.
                        var dpwOutGrpPercent = decimal.Parse(
                            dailyWorkflow.TotalCountInGroupInPercent.Replace("%", ""))
                            / 100;

                        DailyProgressTotalCountInGroup.Progress =
                            decimal.ToDouble(dpwOutGrpPercent);
                    }
                    else
                    {
                        // On a failed insert every field shows "-" and the progress bar is reset
                        // to 0, so stale numbers from an earlier appearance are not left on
                        // screen.
                        BindingContext = new UserCliniciansList
                        {
                            TotalCountInGroup = "-",
                            TotalCountInGroupInPercent = "-",

                            PreRegisteredListCount = "-",
                            SignedinListCount = "-",
                            TriagedListCount = "-",
                            ConcludedListCount = "-"
                        };

                        DailyProgressTotalCountInGroup.Progress = 0;
                        NavigationService.ShowSnack("Failed to load monthly status");
                    }
                    break;

                // An expired session only raises an alert; the placeholder zeros stay bound.
                case System.Net.HttpStatusCode.Unauthorized:
                    await DependencyService.Get<UserDialogs>()
                        .AlertAsync(
                            "It looks like your session has expired!.\nPlease " +
                            "sign-out (your data are safe) and sign in to proceed.",
                            "OroTranscode");
                    break;

                // A status of 0 is treated as no response at all, which is reported as a network
                // failure rather than an HTTP error.
                case 0:
                    NavigationService.ShowSnack("Network failed!");
                    break;

                default:
                    NavigationService.ShowSnack(
                        "Error occured: " + statusCode.ToString());
                    break;
            }
        }

        /// <summary>
        /// This handler only yields for 35 ms and changes no state.
        /// </summary>
        async void DynamicBoolToColorConverter_Changed(
            System.Object sender, System.EventArgs e)
        {
            await Task.Delay(35);
        }

        /// <summary>
        /// Page resources are looked up first and application resources are the fallback; the
        /// indexer on Application.Current.Resources throws if the key exists in neither.
        /// </summary>
        object FindResource(string key) =>
            Resources != null && Resources.TryGetValue(key, out var value)
                ? value
                : Application.Current.Resources[key];

        /// <summary>
        /// Builds one list row in code: a checkbox column, patient details and assessment columns,
        /// plus five context actions that pass the row's item as the command parameter.
        /// </summary>
        ViewCell CreateSymptomItemCell()
        {
            // Context actions and the checkbox behaviour bind their commands against the element
            // named "ViewModel"; the row tap instead finds the nearest ancestor binding context of
            // type CliniciansDashboardViewModel.
            var viewModel = this.FindByName<object>("ViewModel");
            var cell = new ViewCell();

            void AddContextAction(string text, string commandPath)
            {
                var menuItem = new MenuItem { Text = text };
                menuItem.SetBinding(MenuItem.CommandProperty,
                    new Binding(commandPath, BindingMode.OneWay, source: viewModel));
                // Binding "." passes the row's own binding context, the patient item, to the
                // command.
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(menuItem);
            }

            AddContextAction("assess reported symptoms", "ContextMenuClickedCommand1");
            AddContextAction("view reported symptoms", "ContextMenuClickedCommand2");
            AddContextAction("generate summary report", "ContextMenuClickedCommand3");
            AddContextAction("send message to patient", "ContextMenuClickedCommand4");
            AddContextAction("view patient's location", "ContextMenuClickedCommand5");

            var stackLayout = new StackLayout { BackgroundColor = Color.Gray };

            var grid = new Grid
            {
                Margin = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The row background follows ColorCodingInfo through StringToColorConverter, with
            // "AssessmentColorCoding" as the converter parameter.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("ColorCodingInfo", BindingMode.OneWay,
                    (IValueConverter)FindResource("StringToColorConverter"),
                    "AssessmentColorCoding"));

            // Sixteen columns: a fixed 28-unit checkbox column, then star shares for columns 1 to
            // 15. Column indexes used below must stay within 0..15.
            var columnWidths = new[]
            {
                new GridLength(28),
                new GridLength(0.08, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.06, GridUnitType.Star),
                new GridLength(0.08, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.08, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.06, GridUnitType.Star),
                new GridLength(0.05, GridUnitType.Star),
                new GridLength(0.17, GridUnitType.Star)
            };
            foreach (var width in columnWidths)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ListItemTapped", source: new RelativeBindingSource(
                    RelativeBindingSourceMode.FindAncestorBindingContext,
                    typeof(CliniciansDashboardViewModel))));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGesture);

            var checkBox = new CheckBox
            {
                Margin = new Thickness(6, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.Blue
            };
            // TwoWay lets the checkbox write IsSelected back to the item, while the behaviour
            // below also raises ListCheckedChangedCommand on CheckedChanged.
            checkBox.SetBinding(CheckBox.IsCheckedProperty,
                new Binding("IsSelected", BindingMode.TwoWay));

            var checkedChangedBehavior = new EventToCommandBehavior();
            checkedChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                new Binding("ListCheckedChangedCommand", source: viewModel));
            checkedChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty,
                new Binding("."));
            checkedChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "CheckedChanged");
            checkBox.Behaviors.Add(checkedChangedBehavior);

            Grid.SetColumn(checkBox, 0);
            grid.Children.Add(checkBox);

            var smallerTextStyle = (Style)FindResource("SmallerTextLabelFontStyle");

            // Labels are centred, tail-truncated and use the smaller text style unless told
            // otherwise; a null textPath leaves the text unbound for callers that set
            // FormattedText.
            Label AddLabel(int column, Thickness margin, string textPath,
                bool centered = true, bool truncated = true, bool styled = true)
            {
                var label = new Label { Margin = margin, TextColor = Color.Black };
                if (centered)
                    label.HorizontalOptions = LayoutOptions.Center;
                if (truncated)
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                if (styled)
                    label.Style = smallerTextStyle;
                if (textPath != null)
                    label.SetBinding(Label.TextProperty, textPath);
                Grid.SetColumn(label, column);
                grid.Children.Add(label);
                return label;
            }

            AddLabel(1, new Thickness(6, 6, 0, 6), "FirstName", centered: false)
                .VerticalOptions = LayoutOptions.Center;

            // The name label spans columns 2 and 3, which is why no label is placed in column 3.
            var fullNameLabel = AddLabel(2, new Thickness(0, 6), null, centered: false);
            Grid.SetColumnSpan(fullNameLabel, 2);
            fullNameLabel.VerticalOptions = LayoutOptions.Center;
            var secondNameSpan = new Span();
            secondNameSpan.SetBinding(Span.TextProperty, "SecondName");
            var lastNameSpan = new Span();
            lastNameSpan.SetBinding(Span.TextProperty, "LastName");
            var formattedName = new FormattedString();
            formattedName.Spans.Add(secondNameSpan);
            // A literal space separates SecondName and LastName inside one label.
            formattedName.Spans.Add(new Span { Text = " " });
            formattedName.Spans.Add(lastNameSpan);
            fullNameLabel.FormattedText = formattedName;

            AddLabel(4, new Thickness(0, 6), "Gender").VerticalOptions = LayoutOptions.Center;
            AddLabel(5, new Thickness(0, 6), "Age", truncated: false).VerticalOptions = LayoutOptions.Center;
            AddLabel(6, new Thickness(0, 6), "Weight").VerticalOptions = LayoutOptions.Center;
            AddLabel(7, new Thickness(0, 6), "Height").VerticalOptions = LayoutOptions.Center;
            AddLabel(8, new Thickness(0, 6), "IsInPublicContact").VerticalOptions = LayoutOptions.Center;

            AddLabel(9, new Thickness(6, 6, 0, 6), "ReportedOnUi")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(10, new Thickness(0, 6), "SymptomRanking")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(11, new Thickness(0, 6), "SymptomCheckList", centered: false, styled: false)
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(12, new Thickness(0, 6), "IsAssessedYesNo")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(13, new Thickness(0, 6), "AssessedRiskFactor")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(14, new Thickness(0, 6), "HealthCenter")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(15, new Thickness(0, 6), "AssessedAtBy")
                .VerticalTextAlignment = TextAlignment.Start;

            stackLayout.Children.Add(grid);
            cell.View = stackLayout;
            return cell;
        }
    }
}
