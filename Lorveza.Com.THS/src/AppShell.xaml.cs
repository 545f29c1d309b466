/*
 * Provides the app's Shell: it registers page routes, watches each navigation to raise "to"/"from"
 * events for the home, settings and enrol pages, and cancels tab switches while installation or
 * profile setup is unfinished. It also handles the hardware back button and ends it with an exit
 * prompt. A one-second app-wide timer drives the shared countdowns. It also builds one static
 * slide-up message panel that DisplayPromptAsync moves into the current page's first StackLayout
 * and that HidePrompt, a tap or the countdown removes. The constructor must run first, because
 * Instance and the panel's static fields are only assigned there.
 */
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Views;
using Lorveza.Com.THS.Strings;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Lorveza.Com.THS.Enums;

namespace Lorveza.Com.THS
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        /// <summary>
        /// Backing field for IsClinicianLoggedIn; the setter recolours the tab bar each time it is
        /// assigned.
        /// </summary>
        private bool _isClinicianLoggedIn;
        /// <summary>
        /// SetTabBar adds to and removes from this without a null check, so it has to be assigned
        /// before SetTabBar is called with a non-null page.
        /// </summary>
        public static TabBar myTabBar;
        public static bool IsNavigationDisabledTillReady = true;
        /// <summary>
        /// Set by OnNavigating when leaving MoreCmdsPage and cleared by OnNavigated; while it is
        /// true DisplayPromptAsync updates the panel text but does not slide the panel in.
        /// </summary>
        public static bool IsToHideTipOnNavigated;
        /// <summary>
        /// Invoked by PromptForExit after the user confirms, before the app is told to exit.
        /// </summary>
        public static Action EmulateBackPressed;
        /// <summary>
        /// Becomes true only after exit is confirmed, so the next back press falls through to the
        /// platform instead of prompting again.
        /// </summary>
        private bool acceptBack;
        /// <summary>
        /// Seconds left before the message panel hides itself; zero or less means no pending
        /// auto-hide.
        /// </summary>
        static int _alertPanelHideDownCounter = 0;

        /// <summary>
        /// One panel shared by every page; each prompt reparents it into whichever page is current.
        /// </summary>
        static StackLayout _messageFrame;
        static Label _messageTitle;
        static Label _messageText;

        public bool IsClinicianLoggedIn 
        { 
            get { return _isClinicianLoggedIn; } 
            set 
            { 
                _isClinicianLoggedIn = value; 
                // Red only when all three conditions hold; a logged-in clinician without the UWP
                // licence still gets SteelBlue.
                if (_isClinicianLoggedIn && (AppSettings.IsAppLisensedForUWP && App.IsClinician))
                    SetValue(Xamarin.Forms.Shell.TabBarBackgroundColorProperty, Color.Red);
                else
                    SetValue(Xamarin.Forms.Shell.TabBarBackgroundColorProperty, Color.SteelBlue);
            } 
        }
        /// <summary>
        /// Assigned in the constructor; the static prompt methods read the current page through it.
        /// </summary>
        public static AppShell Instance { get; private set; }

        /// <summary>
        /// The string argument is "to" when the target location contains the page name, otherwise
        /// "from".
        /// </summary>
        public event EventHandler<string> OnHomePageNavigatingEventHandler;
        public event EventHandler<string> OnEnrolPageNavigatingEventHandler;
        public event EventHandler<string> OnSettingsPageNavigatingEventHandler;
        /// <summary>
        /// Raised only when HomePage is reached from AddProfilePage, with the new location string
        /// as the argument.
        /// </summary>
        public event EventHandler<string> NavigationEventHandler;

        public AppShell()
        {
            InitializeComponent();
            Instance = this;
            BindingContext = this;
            RegisterRoutes();
            InitMessageFrame();
            // Started by the first shell only; the callback returns true, so the one-second timer
            // repeats for the app's lifetime.
            TimerStart();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {
            IsToHideTipOnNavigated = false;
            // The current state can be null on the first navigation, so every check below
            // null-tests currentPage.
            var currentPage = e.Current?.Location?.OriginalString;
            var targetPage = e.Target.Location.OriginalString;
            var fromTo = string.Empty;

            // Matching is by substring of the location. Example: //HomePage to //SettingsPage
            // raises the home event with "from" and the settings event with "to"; fromTo is
            // reassigned in each block.
            if ((currentPage != null && currentPage.Contains("HomePage")) || targetPage.Contains("HomePage"))
            {
                if (targetPage.Contains("HomePage"))
                    fromTo = "to";
                else
                    fromTo = "from";

                OnHomePageNavigatingEventHandler?.Invoke(this, fromTo);
            }

            if ((currentPage != null && currentPage.Contains("SettingsPage")) || targetPage.Contains("SettingsPage"))
            {
                if (targetPage.Contains("SettingsPage"))
                    fromTo = "to";
                else
                    fromTo = "from";

                OnSettingsPageNavigatingEventHandler?.Invoke(this, fromTo);
            }

            if ((currentPage != null && currentPage.Contains("EnrolPage")) || targetPage.Contains("EnrolPage"))
            {
                if (targetPage.Contains("EnrolPage"))
                    fromTo = "to";
                else
                    fromTo = "from";

                OnEnrolPageNavigatingEventHandler?.Invoke(this, fromTo);
            }

            // Going back (".." or MoreMenuPage) from MoreCmdsPage hides the prompt after a short
            // delay and sets the flag so OnNavigated hides it again once navigation completes.
            if (currentPage != null && (targetPage == ".." || targetPage.Contains("MoreMenuPage")) && currentPage.Contains("MoreCmdsPage"))
            {
                IsToHideTipOnNavigated = true;
                await Task.Delay(100);
                HidePrompt();
            }

            var isTargetAddProfilePage = targetPage.Contains("AddProfilePage");
            // A push of the exact route "EnrolPage" while the current location already contains it
            // is cancelled, so the page is not stacked twice.
            if (currentPage != null && targetPage == "EnrolPage" && currentPage.Contains(targetPage))
            {
                e.Cancel();
                return;
            }

            // Tab switches (ShellSectionChanged) are cancelled while installing, fixing an install
            // or before profile setup, except to AddProfilePage, or to MoreMenuPage/AdminPage for
            // a ClinicianPlus user or on UWP; GoToAsync pushes are not affected.
            if (((targetPage.Contains("MoreMenuPage") || targetPage.Contains("AdminPage")) &&
                (App.IsClinicianPlus || Device.RuntimePlatform == "UWP")) == false)
                if (App.IsInstallingApp || App.IsFixingFailedInstallation || AppSettings.IsProfileSetupCompleted == false)
                    if(isTargetAddProfilePage == false && e.Source == ShellNavigationSource.ShellSectionChanged)
                    {
                        e.Cancel();
                        return;
                    }
        }

        private void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {
            if (IsToHideTipOnNavigated)
            {
                HidePrompt();
                IsToHideTipOnNavigated = false;
            }

            // The hide step above still runs on the first navigation; only the page comparison
            // needs a previous location.
            if (e.Previous == null)
                return;

            var currentPage = e.Current.Location.OriginalString;
            var gotBackFromPage = e.Previous.Location.OriginalString;

            if (currentPage.Contains("HomePage") && gotBackFromPage.Contains("AddProfilePage"))
                NavigationEventHandler?.Invoke(this, currentPage);
        }

        /// <summary>
        /// With no type it registers the fixed set keyed by class name, which is the name
        /// OnNavigating and GoToAsync match against; with a type it registers or unregisters that
        /// single route by type.Name.
        /// </summary>
        void RegisterRoutes(Type type = null, bool isUnregister = false)
        {
            if (type is null)
            {
                Routing.RegisterRoute(nameof(Views.EnrolPage), typeof(EnrolPage));
                Routing.RegisterRoute(nameof(Views.ProfileSwitchPage), typeof(ProfileSwitchPage));
                Routing.RegisterRoute(nameof(Views.SymptomReportPage), typeof(SymptomReportPage));
                Routing.RegisterRoute(nameof(Views.MoreCmdsPage), typeof(MoreCmdsPage));
                Routing.RegisterRoute(nameof(Views.MessageDetailPage), typeof(MessageDetailPage));
                Routing.RegisterRoute(nameof(Views.TechSupportPage), typeof(TechSupportPage));
                Routing.RegisterRoute(nameof(Views.CliniciansDashBoardPage), typeof(CliniciansDashBoardPage));
                Routing.RegisterRoute(nameof(Views.MapPage), typeof(MapPage));
                Routing.RegisterRoute(nameof(Views.AdminPage), typeof(AdminPage));
            }
            else
            {
                if (isUnregister)
                    Routing.UnRegisterRoute(type.Name);
                else
                    Routing.RegisterRoute(type.Name, type);
            }
        }

        void OnMenuItemCloseClicked(object sender, EventArgs e)
        {
            // The null-conditional makes this a no-op when no IExitApplication implementation is
            // registered.
            DependencyService.Get<IExitApplication>()?.ExitApp();
        }

        /// <summary>
        /// A null page hides the tab bar and returns. Otherwise it appends a section hosting a new
        /// AddProfilePage, pops every section to its root, then trims from the front to two
        /// sections. Example: three sections become four, then the first two are removed.
        /// </summary>
        public async Task SetTabBar(string fromPage = null)
        {
            if (fromPage == null)
            {
                SetTabBarIsVisible(this, false);
                return;
            }
            else
                SetTabBarIsVisible(this, true);

            var tabSection = new ShellSection() { Title = "Test", Icon = "test_dark" };
            var tabShellContentItem = new ShellContent() { Content = new AddProfilePage() };

            tabSection.Items.Add(tabShellContentItem);

            AppShell.myTabBar.Items.Add(tabSection);

            foreach (ShellSection section in AppShell.myTabBar.Items)
            {
                // Only sections with a page pushed above the root are popped.
                if(section.Stack?.Count > 1)
                    await section.Stack[1].Navigation.PopToRootAsync();
            }

            while (AppShell.myTabBar.Items.Count > 2)
            {
                AppShell.myTabBar.Items.RemoveAt(0);
                // Each removal waits 100 ms, so the returned task finishes only after all
                // removals.
                await Task.Delay(100);
            }
        }

        async void OnMenuItemClicked(object sender, EventArgs e)
        {
            if (sender is not MenuItem)
                return;
            // The menu item's CommandParameter is used directly as the route passed to GoToAsync.
            var routeBase = ((MenuItem)sender).CommandParameter.ToString();
            await Current.GoToAsync(routeBase ?? "");
        }

        private void TipDismissLink_Tapped(object sender, EventArgs e)
        {

        }

        protected override bool OnBackButtonPressed()
        {
            // The checks run in order, and each true return consumes the press. UWP always gets
            // the platform default.
            if (Device.RuntimePlatform == "UWP")
                return false;

            if (Current.FlyoutIsPresented)
            {
                Current.FlyoutIsPresented = false;
                return true;
            }

            // The pop is queued on the main thread; returning true now stops the platform from
            // also handling the press.
            if (Current.Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await Current.Navigation.PopAsync();
                });

                return true;
            }

            // At the root of any page except HomePage, back goes to the absolute //HomePage route
            // rather than leaving the app.
            if (Current.Navigation.NavigationStack.Count == 1 && 
                Current.CurrentState.Location.ToString().Contains("HomePage") == false)
            {

                Device.BeginInvokeOnMainThread(async () => {
                    await Current.GoToAsync("//HomePage");
                });

                return true;
            }

            if (acceptBack)
                return false;

            PromptForExit();
            return true;
        }

        /// <summary>
        /// On Yes it sets acceptBack before invoking EmulateBackPressed, so the emulated press
        /// passes through OnBackButtonPressed instead of prompting again.
        /// </summary>
        async void PromptForExit()
        {
            if (await DisplayAlert(AppStrings.AppName, AppStrings.AreYouSureToExit, AppStrings.Yes, AppStrings.No))
            {
                acceptBack = true;
                EmulateBackPressed.Invoke();
                DependencyService.Get<IExitApplication>().ExitApp();
            }
        }

        /// <summary>
        /// Raised once per second with typeof(AppShell) as sender, since no instance is involved.
        /// </summary>
        public static event EventHandler OnSecondTick;

        static bool isTimerStarted;

        public static void TimerStart()
        {
            if (isTimerStarted)
                return;
            isTimerStarted = true;
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                OnTimerTick();
                return true;
            });
        }

        /// <summary>
        /// Subscribers are notified first, then the demo countdown and the panel countdown advance.
        /// </summary>
        static void OnTimerTick()
        {
            //announce event for listeners
            OnSecondTick?.Invoke(typeof(AppShell), EventArgs.Empty);

            // Stops at -2. Example: 0 becomes -1, then -2, and stays there because -2 fails the
            // check.
            if (App.CountDownForDemo >= -1)
                App.CountDownForDemo--;

            if (_alertPanelHideDownCounter <= 0)
                return;

            // Example: a counter of 2 hides the panel on the second tick after it was set.
            _alertPanelHideDownCounter--;

            if(_alertPanelHideDownCounter <= 0)
                HidePrompt();

        }

        /// <summary>
        /// Shows the panel only on the listed pages that contain a StackLayout; the auto-hide
        /// countdown starts after the slide-in, so the default 60 hides it about a minute later.
        /// </summary>
        public static async Task DisplayPromptAsync(string msgTitle, string alertMessage, int downCounter = 60, AlertMessageType alertType = AlertMessageType.Default)
        {
            // AdminPage contributes its own inner CurrentPage. AddProfilePage and any unlisted
            // type leave basePage null, so nothing is shown and the countdown is left unchanged.
            ContentPage basePage = null;
            switch(Instance.CurrentPage.GetType().Name)//cast our pages here
            {
                case "AdminPage":
                    basePage = (Instance.CurrentPage as AdminPage)?.CurrentPage as ContentPage;
                    break;
                case "EnrolPage":
                    basePage = Instance.CurrentPage as EnrolPage;
                    break;
                case "HomePage":
                    basePage = Instance.CurrentPage as HomePage;
                    break;
                case "MessageListPage":
                    basePage = Instance.CurrentPage as MessageListPage;
                    break;
                case "MessageDetailPage":
                    basePage = Instance.CurrentPage as MessageDetailPage;
                    break;
                case "MoreCmdsPage":
                    basePage = Instance.CurrentPage as MoreCmdsPage;
                    break;
                case "MoreMenuPage":
                    basePage = Instance.CurrentPage as MoreMenuPage;
                    break;
                case "ProfileSwitchPage":
                    basePage = Instance.CurrentPage as ProfileSwitchPage;
                    break;
                case "SettingsPage":
                    basePage = Instance.CurrentPage as SettingsPage;
                    break;
                case "SymptomReportPage":
                    basePage = Instance.CurrentPage as SymptomReportPage;
                    break;
                case "AddProfilePage":
                    break;
            }

            if (basePage == null ||
                basePage.FirstChild<StackLayout>() is not StackLayout stackLayout)
                return;

            // The panel is appended last, so with EndAndExpand it sits at the bottom of that
            // layout.
            stackLayout.Children.Add(_messageFrame);
            _messageTitle.Text = msgTitle;
            _messageText.Text = alertMessage;

            // Only Error and TipOfDay get their own colours; every other type uses the same dark
            // default.
            var msgBackColor = alertType switch
            {
                AlertMessageType.Error => Color.Red,
                AlertMessageType.TipOfUsage => Color.FromHex("#233842"),
                AlertMessageType.TipOfDay => Color.DarkGreen,
                AlertMessageType.PostItem => Color.FromHex("#233842"),
                AlertMessageType.SubmitBuy => Color.FromHex("#233842"),
                AlertMessageType.SubmitBid => Color.FromHex("#233842"),
                _ => Color.FromHex("#233842"),
            };


            if(IsToHideTipOnNavigated == false)
            {
                _messageFrame.Background = new SolidColorBrush(msgBackColor);
                _messageFrame.Opacity = .75;
                // The panel starts 120 units below its slot, just over its 110 height, slides up
                // over 1.5 s, then fades from 0.75 to full opacity.
                _messageFrame.TranslationY = 120;
                _messageFrame.IsVisible = true;

                await _messageFrame.TranslateTo(0, 0, 1500, Easing.SpringOut);
                await _messageFrame.FadeTo(1, 250); 
            }

            _alertPanelHideDownCounter = downCounter;
        }

        /// <summary>
        /// Returns at once if the panel is already hidden; otherwise it queues the slide-down on
        /// the main thread and hides the panel when the animation ends.
        /// </summary>
        public static void HidePrompt()
        {
            if (_messageFrame.IsVisible == false)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await _messageFrame.TranslateTo(0, 120, 500);
                _messageFrame.IsVisible = false;
            });
        }

        /// <summary>
        /// Runs once per shell construction and replaces the static panel and labels that the
        /// prompt methods use.
        /// </summary>
        void InitMessageFrame()
        {
            var messageFrame = new StackLayout { Margin = 0, Padding = 6, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };
            messageFrame.Background = new SolidColorBrush(Color.FromHex("#233842"));
            messageFrame.HeightRequest = 110;
            messageFrame.TranslationY = 120;
            _messageFrame = messageFrame;
            // Tapping anywhere on the panel clears the countdown first, so a later tick cannot
            // call HidePrompt again, then slides it out.
            _messageFrame.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    _alertPanelHideDownCounter = 0;
                    await _messageFrame.TranslateTo(0, 120, 500);
                    _messageFrame.IsVisible = false;
                }),
                NumberOfTapsRequired = 1
            });

            var headerStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Margin = 0 };
            _messageTitle = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Start, TextColor = Color.Cyan };
            // UWP gets larger title and body fonts than other platforms.
            _messageTitle.FontSize = Device.RuntimePlatform == "UWP" ? 18 : 15;
            var closeXIcon = new Label { Text = "✕", VerticalOptions = LayoutOptions.Start, TextColor = Color.Cyan, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = 16 };
            // The ✕ label repeats the panel's tap handling as an explicit close target.
            closeXIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    _alertPanelHideDownCounter = 0;
                    await _messageFrame.TranslateTo(0, 120, 500);
                    _messageFrame.IsVisible = false;
                }),
                NumberOfTapsRequired = 1
            });

            headerStack.Children.Add(_messageTitle);
            headerStack.Children.Add(closeXIcon);
            _messageFrame.Children.Add(headerStack);
            _messageText = new Label { TextColor = Color.Yellow, FontSize = Device.RuntimePlatform == "UWP" ? 15 : 13 };
            _messageFrame.Children.Add(_messageText);
        }
    }
}
