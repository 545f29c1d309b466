/*
 * Code-behind for a tabbed clinician dashboard that builds its list row templates in code instead
 * of XAML. The constructor runs InitializeComponent and then installs two templates: a ViewCell
 * for each patient record in SymptomsListView, and a read-only checkbox-and-name row for the
 * SymptomsCheckList bindable layout. Page appearing and disappearing are passed on to the view
 * model's async hooks. The picker and switch handlers forward their events to view model commands.
 * Row cells get their converter and style through FindResource, which checks the page's resources
 * before the application's.
 */
using System;
using System.Threading.Tasks;
using Lorveza.Com.THS.Behaviors;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CliniciansDashBoardPage : TabbedPage
    {
        public CliniciansDashBoardPage()
        {
            // Must run before the template setup below, because SymptomsListView,
            // SymptomsCheckList and ViewModel are fields that InitializeComponent fills from the
            // XAML.
            InitializeComponent();
            // A DataTemplate built from a factory calls CreateSymptomItemCell for each cell the
            // list creates, so every row gets its own menu items, gesture, behavior and bindings.
            SymptomsListView.ItemTemplate = new DataTemplate(CreateSymptomItemCell);
            BindableLayout.SetItemTemplate(SymptomsCheckList, new DataTemplate(LoadDataTemplate));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The override is async void because lifecycle methods cannot return a Task, so an
            // exception from the view model hook is not observed by any caller.
            Shell.SetTabBarIsVisible(this,false);
            Profile.ShowInHeader(ProfileToolBarItem, false);
            await ViewModel.OnPageAppearing();
        }
       protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            await ViewModel.OnPageDisappearing();
        }

        private void HealthCenter_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The handler's sender and event arguments are not passed on; the command is executed
            // with a null parameter.
            ViewModel.HealthCenterSelectedIndexChangedCommand.Execute(null);
        }

        private void OrphanedSymptomsShowToggle_OnToggled(object sender, ToggledEventArgs e)
        {
            // The switch shows orphaned symptoms; the view model's flag ignores them.
            ViewModel.IsOrphanedSymptomsIgnoredSwitchToggled = !e.Value;
            // The flag is assigned before the command runs, so the command sees the new value. For
            // example, turning the switch on gives e.Value true, so the flag becomes false.
            ViewModel.VisibilitySwitchToggledCommand.Execute("orphaned");
        }

        async void DynamicBoolToColorConverter_Changed(
            System.Object sender, System.EventArgs e)
        {
            await Task.Delay(35);
        }

        /// <summary>
        /// The page dictionary takes precedence. If neither the page nor the application defines
        /// the key, the application dictionary's indexer throws KeyNotFoundException.
        /// </summary>
        object FindResource(string key) =>
            Resources != null && Resources.TryGetValue(key, out var value)
                ? value
                : Application.Current.Resources[key];

        ViewCell CreateSymptomItemCell()
        {
            // The context actions bind their commands against this object rather than the row,
            // because a row's binding context is its list item.
            var viewModel = this.FindByName<object>("ViewModel");
            var cell = new ViewCell();

            // Each menu item's Command comes from the view model, and its parameter binds to ".",
            // the row's item, so the command gets the record the menu was opened on.
            void AddContextAction(string text, string commandPath)
            {
                var menuItem = new MenuItem { Text = text };
                menuItem.SetBinding(MenuItem.CommandProperty,
                    new Binding(commandPath, BindingMode.OneWay, source: viewModel));
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(menuItem);
            }

            AddContextAction("assess reported symptoms", "ContextMenuAssessReportedCommand");
            AddContextAction("view reported symptoms", "ContextMenuViewAssessedCommand");
            AddContextAction("generate summary report", "ContextMenuGenerateReportCommand");
            AddContextAction("send message to patient", "ContextMenuSendMessageCommand");
            AddContextAction("view patient's location", "ContextMenuViewLocationCommand");

            // The gray container shows through the grid's 1-unit top margin, which gives a thin
            // separator line above each row.
            var stackLayout = new StackLayout { BackgroundColor = Color.Gray };

            var grid = new Grid
            {
                Margin = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The row colour is derived from the item's ColorCodingInfo by the shared converter,
            // with "AssessmentColorCoding" passed as the converter parameter.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("ColorCodingInfo", BindingMode.OneWay,
                    (IValueConverter)FindResource("StringToColorConverter"),
                    "AssessmentColorCoding"));

            // Column 0 is a fixed 28 units for the checkbox. The other 15 columns share the
            // remaining width in proportion to their weights, which add up to 0.98, so the last
            // column gets about 0.17 / 0.98, or 17%. The indices match the Grid.SetColumn calls
            // below.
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
            // Unlike the context actions, the tap command is found by walking up to the nearest
            // ancestor whose binding context is a CliniciansDashboardViewModel. The tapped item is
            // its parameter.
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
            // TwoWay writes the user's tick back into the item's IsSelected.
            checkBox.SetBinding(CheckBox.IsCheckedProperty,
                new Binding("IsSelected", BindingMode.TwoWay));

            // The behavior is set up to run ListCheckedChangedCommand on the checkbox's
            // CheckedChanged event, with the row item as the parameter.
            var checkedChangedBehavior = new EventToCommandBehavior();
            checkedChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                new Binding("ListCheckedChangedCommand", source: viewModel));
            checkedChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty,
                new Binding("."));
            checkedChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "CheckedChanged");
            checkBox.Behaviors.Add(checkedChangedBehavior);

            Grid.SetColumn(checkBox, 0);
            grid.Children.Add(checkBox);

            // The style is resolved once per cell and shared by every styled label in it.
            var smallerTextStyle = (Style)FindResource("SmallerTextLabelFontStyle");

            // By default a label is centered, tail-truncated and given the smaller style. A null
            // textPath leaves Text unbound, for a label that uses FormattedText instead.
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

            // The name label spans columns 2 and 3. Its text is SecondName and LastName joined by
            // a literal space, so an empty SecondName leaves a leading space.
            var fullNameLabel = AddLabel(2, new Thickness(0, 6), null, centered: false);
            Grid.SetColumnSpan(fullNameLabel, 2);
            fullNameLabel.VerticalOptions = LayoutOptions.Center;
            var secondNameSpan = new Span();
            secondNameSpan.SetBinding(Span.TextProperty, "SecondName");
            var lastNameSpan = new Span();
            lastNameSpan.SetBinding(Span.TextProperty, "LastName");
            var formattedName = new FormattedString();
            formattedName.Spans.Add(secondNameSpan);
            formattedName.Spans.Add(new Span { Text = " " });
            formattedName.Spans.Add(lastNameSpan);
            fullNameLabel.FormattedText = formattedName;

            AddLabel(4, new Thickness(0, 6), "Gender").VerticalOptions = LayoutOptions.Center;
            // Age is the only label here without tail truncation.
            AddLabel(5, new Thickness(0, 6), "Age", truncated: false).VerticalOptions = LayoutOptions.Center;
            AddLabel(6, new Thickness(0, 6), "Weight").VerticalOptions = LayoutOptions.Center;
            AddLabel(7, new Thickness(0, 6), "Height").VerticalOptions = LayoutOptions.Center;
            AddLabel(8, new Thickness(0, 6), "IsInPublicContact").VerticalOptions = LayoutOptions.Center;

            // Columns 9 to 15 align their text to the top, while columns 1 to 8 center their
            // labels vertically.
            AddLabel(9, new Thickness(6, 6, 0, 6), "ReportedOnUi")
                .VerticalTextAlignment = TextAlignment.Start;
            AddLabel(10, new Thickness(0, 6), "SymptomRanking")
                .VerticalTextAlignment = TextAlignment.Start;
            // This label is left-aligned and keeps the default style instead of the smaller text
            // style.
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

            // The grid sits inside the gray layout, which becomes the cell's whole view.
            stackLayout.Children.Add(grid);
            cell.View = stackLayout;
            return cell;
        }

        /// <summary>
        /// Template for each SymptomsCheckList entry: a checkbox showing IsSet next to the entry's
        /// Name.
        /// </summary>
        object LoadDataTemplate()
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(0) };
            CheckBox checkBox = new CheckBox { Color = Color.DodgerBlue };
            checkBox.Margin = new Thickness(6, 0, 0, 0);
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsSet");
            // Disabled after binding, so the box only shows IsSet and cannot be toggled. When
            // IsVisible is false, only the checkbox is hidden and the name still shows.
            checkBox.IsEnabled = false;
            checkBox.SetBinding(CheckBox.IsVisibleProperty, "IsVisible");
            Label nameLabel = new Label();
            nameLabel.Margin = new Thickness(0, 6, 0, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            stackLayout.Children.Add(checkBox);
            stackLayout.Children.Add(nameLabel);
            return stackLayout;
        }
    }
}
