/*
 * This page is the app's home screen. On each appearance it loads the host profile if needed, asks
 * for location and phone permissions, stores the device's number, refreshes the location, and runs
 * the demo countdown. It then handles a failed registration and routes the user to language
 * choice, enrolment, or the daily-report panel. While it is visible it listens on a
 * MessagingCenter channel and on the shell's per-tick event, and it drops both in OnDisappearing.
 * Each tick refreshes the time-since-last-report text through the static UpdateTimeValues, which
 * reaches the controls through the static homePage field, and runs countdowns that poll for
 * messages, a new version and pending account updates.
 */
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using Lorveza.Com.THS.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Set during OnAppearing when a failed profile registration is found on the first run
        /// (AppRunTimesCount 0). It then leads to the fix-it prompt or to the registration-failed
        /// alert.
        /// </summary>
        bool failedJustNow;
        /// <summary>
        /// Static handle to the last constructed page, so the static UpdateTimeValues can reach its
        /// labels. Each new HomePage replaces it.
        /// </summary>
        static HomePage homePage;
        /// <summary>
        /// Becomes true at the end of OnAppearing and is never reset. Until then
        /// OnLangUiRadioButtonChanged ignores changes, so the radio buttons checked in code while
        /// restoring the language do not write back.
        /// </summary>
        bool isPageLoaded;
        /// <summary>
        /// Page-local flag set when a stored language was restored on the fix-it path. It lets
        /// ChooseLanguageButton_Clicked continue even while AppSettings.IsLanguageSelected is still
        /// false.
        /// </summary>
        bool isLanguageSelected;

        public HomePage()
        {
            InitializeComponent();
            // Needed before any tick reaches UpdateTimeValues, which dereferences homePage.
            homePage = this;
            // After every shell navigation the header and daily-report panel are redrawn by
            // Instance_NavigationEventHandler.
            AppShell.Instance.NavigationEventHandler += Instance_NavigationEventHandler;

            // On a fresh install (no profile in memory, no host id stored) an empty AddedMember is
            // used, so code that reads App.ActiveProfile fields, such as ShowDailyReportUI, has an
            // object to work on.
            if ((App.ActiveProfile == null) && (AppSettings.HostMemberId == 0))
            {
                App.ActiveProfile = new AddedMember();
            }
        }

        private async void Instance_NavigationEventHandler(object sender, string e)
        {
            // Runs after each shell navigation. It redraws the profile header and then recomputes
            // the daily-report panel from App.ActiveProfile.
            Profile.ShowInHeader(ProfileToolBarItem, false);

            await ShowDailyReportUI();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A host id is stored but no profile is in memory, so the host's profile is read from
            // the local database.
            if (( App.ActiveProfile == null) && (AppSettings.HostMemberId > 0))
            {
                App.ActiveProfile = await DbLocalAddedMembers.Instance.GetItemByIdAsync(AppSettings.HostMemberId);
            }

            // Paired with the Unsubscribe in OnDisappearing, so at most one subscription exists
            // while the page is shown.
            MessagingCenter.Subscribe<object, System.Collections.Generic.Dictionary<string, string>>(this, CONSTANT.MessagingCenterKey, OnMessageReceived);

            // Permissions are asked only while no install geolocation has been stored yet.
            if (string.IsNullOrEmpty(AppSettings.InstallGeoLocation))
                await GetRequiredPermissions();

            if (Device.RuntimePlatform != "UWP")
            {
                // Not on UWP. The number from the platform service is stored only when none is
                // stored yet, so an existing number is never overwritten.
                string number = DependencyService.Get<ITelephoneInfo>()?.GetNumber();
                if (!string.IsNullOrEmpty(number))
                {
                    if (string.IsNullOrEmpty(AppSettings.OwnerTelNumber))
                    {
                        AppSettings.OwnerTelNumber = number;
                    }
                }
            }

            // Could be pulled off if it is available from elsewhere
            if (App.IsAppStartUp || App.IsInstallingApp)
            {
                // The pattern needs two unsigned decimals with at least four fractional digits,
                // joined by ";". For example "9.0301;38.7468" passes, while "9.03;38.7" or
                // "-1.2345;36.8219" fail, and then the location is refreshed.
                if (!System.Text.RegularExpressions.Regex.IsMatch(AppSettings.InstallGeoLocation, @"^\d+\.\d{4,};\d+\.\d{4,}$"))
                {
                    await Utils.UpdateMyLocation(false);
                }
            }

            // Removed again in OnDisappearing, so OnAppTimerSecondTick runs only while this page
            // is shown.
            AppShell.OnSecondTick += OnAppTimerSecondTick;

            // For the first time only
            if (App.IsInstallingApp)
            {
                // The demo path runs once: it clears the install flag, starts the counter at 10
                // and swaps the language panel for the countdown panel. This page only shows the
                // counter (OnAppTimerSecondTick) and never lowers it, so the 100 ms polling loop
                // ends only when the counter is lowered below -1 elsewhere.
                if (AppSettings.IsDemoModeEnabled)
                {
                    App.IsInstallingApp = false;

                    App.CountDownForDemo = 10;
                    DemoCountDownPanel.IsVisible = true;
                    LanguagePanel.IsVisible = false;

                    while (App.CountDownForDemo >= -1)
                    {
                        await Task.Delay(100);
                    }

                    DemoCountDownPanel.IsVisible = false;
                    LanguagePanel.IsVisible = true;
                }
            }

            // Check if profile reg goes wrong and come back empty

            if (App.IsAddProfileUnsuccessful)
            {
                // Cleared first, so the failed registration is handled on one appearance only.
                App.IsAddProfileUnsuccessful = false;

                // With a host already registered, the owner's profile is restored and the rest of
                // the appearance logic is skipped.
                if (AppSettings.HostMemberId > 0)
                {
                    await Profile.RestoreOwnerProfile();

                    return;
                }
                else
                {
                    // Without a host, only a failure on the very first run (AppRunTimesCount 0)
                    // counts as having just failed.
                    failedJustNow = AppSettings.AppRunTimesCount == 0;
                }
            }

            // The fix-it prompt needs no host, not already fixing, and either a failure just now
            // or more than one run. Example: HostMemberId 0 and AppRunTimesCount 2 prompts.
            // AppRunTimesCount 1 without a fresh failure skips both branches.
            if ((AppSettings.HostMemberId == 0) && ((failedJustNow || (AppSettings.AppRunTimesCount > 1)) && !App.IsFixingFailedInstallation))
            {
                var tryAgain = await DisplayAlert(
                    AppStrings.RegistrationLetsFixIt,
                    AppStrings.RegistrationLetsFixItInfo,
                    AppStrings.TryNow, AppStrings.TryLater);

                if (tryAgain)
                {
                    await TipMessage.Restore();      // Restore Tip of Usage once application error is cleared up

                    App.IsFixingFailedInstallation = true;

                    // Starts a new profile build before its PreferredLanguage is set on the next
                    // line.
                    Profile.InitProfileCreation(true);

                    App.BuildProfile.PreferredLanguage = AppSettings.PreferredLanguage;

                    // Only the om, am and en buttons are pre-checked here. For any other stored
                    // code no button is checked, but isLanguageSelected below still becomes true
                    // if a code is stored.
                    switch (AppSettings.PreferredLanguage)
                    {
                        case "om":
                            omLanguage.IsChecked = true;
                            break;
                        case "am":
                            amLanguage.IsChecked = true;
                            break;
                        case "en":
                            enLanguage.IsChecked = true;
                            break;
                    }

                    isLanguageSelected = !string.IsNullOrEmpty(AppSettings.PreferredLanguage);
                }
                else
                {
                    await DisplayAlert(
                        AppStrings.RegistrationToFixLater,
                        AppStrings.RegistrationToFixLaterInfo,
                        AppStrings.OK);

                    // Choosing "later" shows an explanation and then exits the app.
                    DependencyService.Get<IExitApplication>().ExitApp();

                    return;
                }
            }
            else if ((AppSettings.HostMemberId == 0) && failedJustNow)
            {
                // Because the branch above takes every failedJustNow case that is not already
                // fixing, this alert appears only when a failure is found while
                // IsFixingFailedInstallation is already true.
                await DisplayAlert(
                        AppStrings.RegistrationFailed,
                        AppStrings.RegistrationFailedInfo,
                        AppStrings.OK);

                return;
            }

            // Any non-empty value sends the user to AddProfilePage. UWP pushes a new page, while
            // other platforms route through the shell with param EnrolPage.
            if (!string.IsNullOrEmpty(App.IsToNavigateToAddProfilePage))
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    await Navigation.PushAsync(new AddProfilePage(true));
                }
                else
                {
                    await Shell.Current.GoToAsync("//AddProfilePage?param=EnrolPage");
                }

                return;
            }

            // A cancelled add-member outside startup clears the pending navigation request and, if
            // a host exists, returns to the owner's profile.
            if (App.IsAddMemberCancelled && !App.IsAppStartUp)
            {
                App.IsToNavigateToAddProfilePage = string.Empty;

                if (AppSettings.HostMemberId > 0)
                {
                    await Profile.RestoreOwnerProfile();
                }
            }

            // Runs on the first appearance only, because IsAppStartUp is cleared at the end.
            // Failures while setting the radio button texts are swallowed so startup goes on.
            if (App.IsAppStartUp)
            {
                try
                {
                    omLanguage.Content = AppStrings.ChooseAfanOromo;
                    amLanguage.Content = AppStrings.ChooseAmharic;
                    enLanguage.Content = AppStrings.ChooseEnglish;
                    soLanguage.Content = AppStrings.ChooseSomali;
                    tiLanguage.Content = AppStrings.ChooseTigrinya;
                }
                catch (Exception)
                {
                }

                // Restores the owner's profile at startup when the active profile belongs to a
                // registered host.
                if (App.ActiveProfile.HostMemberId > 0)
                {
                    await Profile.RestoreOwnerProfile();
                }

                App.IsAppStartUp = false;
            }

            Profile.ShowInHeader(ProfileToolBarItem, false);

            // Both panels are hidden before routing, so the chosen branch below decides which one
            // is shown again.
            LanguagePanel.IsVisible = false;

            SinceLastDailyReportPanel.IsVisible = false;
            MotoTextFrame.IsVisible = AppSettings.HostMemberId == 0;

            // Order matters: a requested enrolment re-run wins, then startup checks during install
            // or unfinished setup, then the registration-failed prompt when no host exists, and
            // only then the daily report.
            if (App.IsReRunnigEnrol)
            {
                await ProceedToEnrolment();
            }
            else if (App.IsInstallingApp || !AppSettings.IsProfileSetupCompleted)
            {
                await CheckStartup();
            }
            else if (AppSettings.HostMemberId == 0)
            {
                MotoTextFrame.IsVisible = false;
                SinceLastDailyReportPanel.IsVisible = false;
                DailyReportPanel.IsVisible = false;

                await AppShell.DisplayPromptAsync(AppStrings.RegistrationFailed, AppStrings.RegistrationFailedInfo, 600, AlertMessageType.Error);
            }
            else
            {
                await ShowDailyReportUI();
            }

            // From here on, radio button changes are acted on and shell navigation is allowed
            // again.
            isPageLoaded = true;
            AppShell.IsNavigationDisabledTillReady = false;
        }

        private async Task GetRequiredPermissions()
        {
            // Phone permission is treated as granted on UWP, so only location is checked there.
            var locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            var phoneStatus = Device.RuntimePlatform == "UWP"
                                                        ? PermissionStatus.Granted
                                                        : await Permissions.CheckStatusAsync<Permissions.Phone>();

            // One combined explanation is shown before any system request, if either permission is
            // missing.
            if ((locationStatus != PermissionStatus.Granted) || (phoneStatus != PermissionStatus.Granted))
            {
                // Notify user if either of these two permissions has not been granted
                await DisplayAlert(
                    AppStrings.LocationAndPhonePermission,
                    AppStrings.LocationAndPhonePermissionMore,
                    AppStrings.OK);
            }

            // Each missing permission is requested separately. The results are not used further in
            // this method.
            if (locationStatus != PermissionStatus.Granted)
            {
                locationStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            if (phoneStatus != PermissionStatus.Granted)
            {
                phoneStatus = await Permissions.RequestAsync<Permissions.Phone>();
            }

        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops the per-tick refresh while another page is in front.
            AppShell.OnSecondTick -= OnAppTimerSecondTick;
            // Subscribed again when the page appears, so each message is handled once.
            MessagingCenter.Unsubscribe<object, System.Collections.Generic.Dictionary<string, string>>(this, CONSTANT.MessagingCenterKey);
        }

        /// <summary>
        /// Checks run in order: language first, with the panel shown and the method returning so
        /// the user continues through ChooseLanguageButton_Clicked, then unfinished profile setup
        /// leading to enrolment, else the daily report.
        /// </summary>
        private async Task CheckStartup()
        {
            if (!AppSettings.IsLanguageSelected)
            {
                LanguagePanel.IsVisible = true;
                return;
            }

            if (!AppSettings.IsProfileSetupCompleted)
            {
                Title = AppStrings.Hello;
                await ProceedToEnrolment();

                return;
            }

            await ShowDailyReportUI();
        }

        private async void ProceedToEnrolButton_Clicked(object sender, EventArgs e)
        {
            await ProceedToEnrolment();
        }

        private async Task ProceedToEnrolment()
        {
            // A registered host goes to AddProfilePage with param EnrolPage on every platform.
            if (AppSettings.HostMemberId > 0)
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    await Shell.Current.GoToAsync("//AddProfilePage?param=EnrolPage");
                }
                else
                {
                    await Shell.Current.GoToAsync("//AddProfilePage?param=EnrolPage");
                }

                return;
            }

            // Registration is now down in login page
            if (Device.RuntimePlatform == "UWP")
            {
                // Upload Health Centers once
                if (!AppSettings.IsHealthCentersUploaded)
                {
                    await AppShell.DisplayPromptAsync("Uploading Health Centers & Initialising Clinical Symptoms Data", "Clinical database initialisation by uploading registered Health Centers and uploading Clinical Symptoms data will be carried out.\n\n Please wait...", 180, AlertMessageType.TipOfUsage);
                    AppSettings.IsHealthCentersUploaded = await Utils.UploadHealthCenters();
                    AppShell.HidePrompt();
                }

                // Upload Clinical Symptoms once
                if (!AppSettings.IsSymptomsDataUploaded)
                {
                    // Waits 100 ms after the previous prompt is hidden before the next prompt is
                    // shown.
                    await Task.Delay(100);

                    await AppShell.DisplayPromptAsync("Uploading Clinical Symptoms", "Initializing database with clinical symptoms for patients checklist.\n\n Please wait...", 180, AlertMessageType.TipOfUsage);
                    AppSettings.IsSymptomsDataUploaded = await ClinicalSymptoms.Init();
                    AppShell.HidePrompt();
                }

                // Without a host, every platform ends at EnrolPage. UWP first seeds the
                // health-center and symptom data.
                await Shell.Current.GoToAsync("EnrolPage");
            }
            else
            {
                await Shell.Current.GoToAsync("EnrolPage");
            }
        }

        private async void ChooseLanguageButton_Clicked(object sender, EventArgs e)
        {
            // Either the persisted flag or the page-local flag restored on the fix-it path allows
            // going on. Going on persists the choice and restarts home navigation.
            if (!AppSettings.IsLanguageSelected && !isLanguageSelected)
            {
                // App restarts after language selection and reverts language selected to the last choice; hence, the else below
                await DisplayAlert(
                    AppStrings.PleaseChooseLanguageTitle,
                    AppStrings.PleaseChooseLanguageMore,
                    AppStrings.OK);
            }
            else
            {
                AppSettings.IsLanguageSelected = true;

                App.Instance.RestartHomeNavigation(true, false);
            }

        }

        private void OnLangUiRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            // Ignored until the first appearance finishes, so the programmatic IsChecked
            // assignments while restoring the language have no effect.
            if (!isPageLoaded)
            {
                return;
            }

            var radioButton = sender as RadioButton;
            if (radioButton == null)
            {
                return;
            }

            // A selection change raises the event for the unchecked button too. Only the newly
            // checked one (e.Value true) is handled.
            if (!e.Value)
            {
                return;
            }

            var radioButtonTag = radioButton.GetValue(CustomTag.TagProperty)?.ToString();

            if (string.IsNullOrEmpty(radioButtonTag))
            {
                return;
            }

            // The first two characters of the tag become the language code for both the new
            // profile and the UI. For example, a tag "en-GB" gives "en".
            App.BuildProfile.PreferredLanguage = App.UserInterfaceLanguage = radioButtonTag.Substring(0, 2);

            AppSettings.IsLanguageSelected = true;
        }

        private async void OnDailyReportButton_Clicked(object sender, EventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            // Each report button carries its rank in CommandParameter. For example, "2" gives
            // SymptomRanking 2, which the report page then reads from AppSettings.
            AppSettings.SymptomRanking = Convert.ToInt32(button.CommandParameter);

            await SendReport();
        }

        private async void EmergencyReport_Tapped(object sender, EventArgs e)
        {
            // The emergency tap takes the same path as the daily-report buttons, with rank 9.
            AppSettings.SymptomRanking = 9;

            await SendReport();
        }

        private async Task SendReport()
        {
            // A UWP install set up for an organization sends only test reports, after the user
            // confirms. Cancelling stops here.
            if (Device.RuntimePlatform == "UWP" && AppSettings.IsOrganizationEntity)
            {
                var shallSendReport = await DisplayAlert(
                    AppStrings.AppName,
                    "This App is configured as a standalone for an organization and no " +
                    "symptom reports are enabled as for the smartphone App.\n\n" +
                    "However, you can send Test Symptom Reports for testing your system. Such Test Sysmptom Reports " +
                    "will be routinely deleted within 24 hours." +
                    "\n\nProceed with sending a Test Symprom Report?",
                    AppStrings.OK, AppStrings.Cancel);

                if (!shallSendReport)
                {
                    return;
                }
            }

            // UWP pushes the report page, while other platforms route through the shell.
            if (Device.RuntimePlatform == "UWP")
            {
                await Navigation.PushAsync(new SymptomReportPage());
            }
            else
            {
                await Shell.Current.GoToAsync("SymptomReportPage");
            }
        }

        private async Task ShowDailyReportUI()
        {
            // The report buttons start hidden and are shown below only when a report is due or
            // overdue.
            SinceLastDailyReportPanel.IsVisible = true;
            DailyReportPanel.IsVisible = false;

            // Uses the personalised greeting only when the profile has a non-empty first name.
            Title = App.ActiveProfile.FirstName.Length > 0 ? string.Format(AppStrings.HelloByName, App.ActiveProfile.FirstName) : AppStrings.Hello;

            DateTime lastReportedAt;

            _ = System.TimeZoneInfo.FindSystemTimeZoneById(AppSettings.TimeZoneName).GetUtcOffset(DateTime.Now).TotalMinutes;

            if (App.ActiveProfile.LastSymptomReportAt == null)
            {
                // A missing time becomes the sentinel MinValue plus one day. The day of margin
                // keeps the implicit conversion to DateTimeOffset inside its range for time zones
                // ahead of UTC. The sentinel is written back to the profile object.
                App.ActiveProfile.LastSymptomReportAt = DateTime.MinValue.AddDays(1);
            }

            // Rebuilt from local ticks as a DateTime of unspecified kind, so the subtraction with
            // DateTime.Now compares local wall-clock times.
            lastReportedAt = new DateTime(App.ActiveProfile.LastSymptomReportAt.Value.LocalDateTime.Ticks);

            TimeSpan difference = DateTime.Now.Subtract(lastReportedAt);
            _ = difference.TotalHours;

            // The sentinel means no report has been made yet, so "none so far" is shown and the
            // next-report line is hidden.
            if (App.ActiveProfile.LastSymptomReportAt == DateTime.MinValue.AddDays(1))
            {
                SinceLastDailyReportLabel.Text = AppStrings.DailyReportNoneSoFar;

                NextDailyReportLabel.IsVisible = false;
            }
            else
            {
                NextDailyReportLabel.IsVisible = true;
                // A profile that has never reported (a clinician's temporary profile) has no time yet.
                UpdateTimeValues((App.ActiveProfile.LastSymptomReportAt ?? DateTime.MinValue.AddDays(1)).LocalDateTime.Ticks, App.ActiveProfile.LastSymptomReportCode);
            }

            difference = DateTime.Now.Subtract(lastReportedAt);
            // Rounded to whole hours, for example 19.6 becomes 20, which then counts as 20 or more
            // below.
            var hoursSincelastReport = Math.Round(difference.TotalHours, 0);

            difference = DateTime.Now.Subtract(lastReportedAt);
            // More than 24 hours since the last report shows the report buttons with an overdue
            // notice.
            if (difference.TotalHours > 24)
            {
                // Show daily report

                DailyReportPanel.IsVisible = true;
                NextDailyReportLabel.Text = AppStrings.DailyReportIsOverDue;
            }
            else
            {
                if (DateTime.Now.Day == lastReportedAt.Day && hoursSincelastReport < 20)
                {
                    // On the same day the countdown runs to 20 hours, and the report is then due.
                    // For example, a report 5 hours ago shows 15 hours remaining.
                    NextDailyReportLabel.Text = string.Format(AppStrings.DailyReportDueInHours, 20 - hoursSincelastReport);    // (18 + 2) 2 is the added offset
                }
                else if (DateTime.Now.Day != lastReportedAt.Day || hoursSincelastReport >= 20)
                {
                    // On a later day, or after 20 hours or more, the report is due at 18 hours.
                    // Example: reported at 22:00, now 09:00 the next day gives 11 hours, so it is
                    // due in 7 hours. Reported at 17:00, now 11:30 the next day gives 18.5,
                    // rounded to 19, so it is due now.
                    if (hoursSincelastReport >= 18)   // (10 + 8)
                    {
                        // Show daily report

                        DailyReportPanel.IsVisible = true;
                        NextDailyReportLabel.Text = AppStrings.DailyReportIsDueNow;
                    }
                    else
                    {
                        NextDailyReportLabel.Text = string.Format(AppStrings.DailyReportDueInHours, 18 - hoursSincelastReport);    // (10 + 8)
                    }
                }
                else
                {
                    await DisplayAlert("Unaccounted for condition.", "", AppStrings.OK);
                }
            }

        }

        private async void Profile_Clicked(object sender, EventArgs e)
        {
            // Switching person is ignored while a profile is being added.
            if (AppSettings.HasStartedAddingProfile)
            {
                return;
            }

            await Profile.TestAndSwitchPerson();
        }

        public async void OnMessageReceived(object sender, System.Collections.Generic.Dictionary<string, string> payload)
        {
            // A payload without a "MessageType" key is ignored.
            if (!payload.ContainsKey("MessageType"))
            {
                return;
            }

            // Debug and silent sync messages return after queueing empty work on the main thread
            // and show nothing.
            if (payload["MessageType"] == "SyncMessageDebug")
            {
                _ = payload["params"];

                Device.BeginInvokeOnMainThread(async () =>
                    {
                    });

                return;
            }

            if (payload["MessageType"] == "SyncMessageSilent")
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                    });

                return;
            }

            // Every message type from here on needs a MessageBody0 entry.
            if (!payload.ContainsKey("MessageType") || !payload.ContainsKey("MessageBody0"))
            {
                return;
            }

            // OTP error messages are always shown. Other errors are shown at most once per 60
            // minutes. Example: the last one shown at 10:00 UTC, so one at 10:30 is dropped and
            // one at 11:01 is shown and resets the time.
            if (payload["MessageType"].Contains("Error"))
            {
                if (payload["MessageType"].StartsWith("OTP"))
                {
                    await DisplayAlert(
                        AppStrings.AppName,
                            payload["MessageBody0"],
                            AppStrings.OK);
                }
                else
                {
                    if (AppSettings.PnsRegFailedLastErrorTime.AddMinutes(60) < DateTime.UtcNow)
                    {
                        await DisplayAlert(
                            AppStrings.AppName,
                            payload["MessageBody0"],
                            AppStrings.OK);

                        AppSettings.PnsRegFailedLastErrorTime = DateTime.UtcNow;
                    }
                }
            }
            else
            {
                var from = payload["MessageBody0"];

                // OTP messages show only the body. Other messages also show the service center, so
                // they need a ServiceCenterAddress0 entry.
                if (payload["MessageType"].StartsWith("OTP"))
                {
                    await DisplayAlert(
                            AppStrings.AppName,
                            from,
                            AppStrings.OK);
                }
                else
                {
                    await DisplayAlert(
                            AppStrings.AppName,
                            "Message received from: " + from + "\n\n message: " + payload["MessageBody0"] + "\n\nService center: " + payload["ServiceCenterAddress0"],
                            AppStrings.OK);
                }
            }

        }

        /// <summary>
        /// Countdowns share one scheme: a value of -1 or below is idle. Each tick lowers an active
        /// counter by one, and its action fires on the tick that takes it from 0 to -1.
        /// </summary>
        async void OnAppTimerSecondTick(object sender, EventArgs e)
        {
            // The elapsed-time label is refreshed here only while a host exists and
            // App.IsGlobalTimerStarted is false.
            if (AppSettings.HostMemberId > 0 && !App.IsGlobalTimerStarted)
            {
                // A profile that has never reported (a clinician's temporary profile) has no time yet.
                UpdateTimeValues((App.ActiveProfile.LastSymptomReportAt ?? DateTime.MinValue.AddDays(1)).LocalDateTime.Ticks, App.ActiveProfile.LastSymptomReportCode);
            }
            // Shows the demo counter value while it is -1 or above, the same range the OnAppearing
            // loop waits through.
            if (App.CountDownForDemo > -1)
            {
                DemoCountDownLabel.Text = App.CountDownForDemo.ToString();
            }
            if (App.CountDownToMessageCheck > -1)
            {
                App.CountDownToMessageCheck--;
                // Re-armed to 900 at once, so the message fetch repeats every 901 ticks.
                if (App.CountDownToMessageCheck < 0)
                {
                    App.CountDownToMessageCheck = 900;
                    // Each fetched message is saved locally by its GUID. Only the first broadcast
                    // in the list is shown and logged.
                    List<Message> lstMessages = await DbMessages.Instance.GetBroadUniCastMessagesAsync(AppSettings.HostMemberId);
                    int broadCastIndex = -1;
                    if (lstMessages != null && lstMessages.Count > 0)
                    {
                        for (int i = 0; i < lstMessages.Count; i++)
                        {
                            await DbLocalMessages.Instance.SaveByGuidAsync(lstMessages[i]);
                            if (broadCastIndex == -1 && lstMessages[i].MessageType == EventType.BroadCastMessage)
                            {
                                broadCastIndex = i;
                            }
                        }
                        if (broadCastIndex > -1)
                        {
                            await PleaseWait.Start(lstMessages[broadCastIndex].MessageSubject, lstMessages[broadCastIndex].MessageBody, true);
                            // The event id joins the message GUID with the host id. The "yy-MM-dd
                            // HH:mm:ss.fff" text sorts in time order as a plain string.
                            EventLog log = new EventLog()
                            {
                                EventId = $"{lstMessages[broadCastIndex].MessageGuid}:{AppSettings.HostMemberId}",
                                EventType = lstMessages[broadCastIndex].MessageType,
                                CreatedAt = DateTime.Now,
                                SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff")
                            };
                            await DbEventLogs.Instance.SaveEventLogAsync(log);
                        }
                    }
                }
            }
            if (App.CountDownToVersionCheck > -1)
            {
                App.CountDownToVersionCheck--;
                // The version check runs only on the tick the counter passes 0, and this page does
                // not re-arm it. If the app is installing at that tick, no check runs.
                if (App.CountDownToVersionCheck < 0 && App.IsInstallingApp == false)
                {
                    ApiCommand apiCommand = await CustomCommands.Instance.CheckForNewAppVersion(true);
                    if (apiCommand != null && apiCommand.IsSuccess)
                    {
                        await PleaseWait.Start(apiCommand.StringValue, apiCommand.ReturnString, true);
                        EventLog log = new EventLog()
                        {
                            EventId = $"{apiCommand.CommandParam}:{AppSettings.HostMemberId}",
                            EventType = apiCommand.CommandId,
                            CreatedAt = DateTime.Now,
                            SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff")
                        };
                        await DbEventLogs.Instance.SaveEventLogAsync(log);
                    }
                }
            }
            if (App.CountDownToSystemCheck > -1)
            {
                // This counter is only lowered here. No action is tied to it in this page.
                App.CountDownToSystemCheck--;
            }
            if (App.CountDownToUpdateCheck > -1)
            {
                App.CountDownToUpdateCheck--;
                if (App.CountDownToUpdateCheck < 0)
                {
                    // The member record is read only while an email or password change is pending
                    // on the active profile.
                    if ((App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Email) > 0 || (App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Password) > 0)
                    {
                        Member member = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                        if (member != null)
                        {
                            bool toDoUpdate = false;
                            AddedMember local = await DbLocalAddedMembers.Instance.GetItemByIdAsync(App.ActiveProfile.MemberId);
                            Utils.PublicInstancePropertiesEqual(local, App.ActiveProfile);
                            // A verified email clears the Email bit on the member, and the new
                            // flags are copied to the active profile.
                            if (member.IsEmailVerified == true)
                            {
                                member.PendingUpdateFlags = member.PendingUpdateFlags & ~PendingUpdate.Email;
                                App.ActiveProfile.PendingUpdateFlags = member.PendingUpdateFlags;
                                App.ActiveProfile.IsEmailVerified = true;
                                toDoUpdate = true;
                            }
                            // A stored hash that differs from the local one is taken as a
                            // completed password change. The Password bit is cleared and the new
                            // hash and time are copied. Both clears work on
                            // member.PendingUpdateFlags, so they add up.
                            if (member.HashedPassword != local.HashedPassword)
                            {
                                member.PendingUpdateFlags = member.PendingUpdateFlags & ~PendingUpdate.Password;
                                App.ActiveProfile.PendingUpdateFlags = member.PendingUpdateFlags;
                                App.ActiveProfile.HashedPassword = member.HashedPassword;
                                App.ActiveProfile.PasswordUpdatedAt = member.PasswordUpdatedAt;
                                toDoUpdate = true;
                            }
                            // The member record and the local profile are saved together only when
                            // something changed.
                            if (toDoUpdate)
                            {
                                await DbMembers.Instance.SaveMemberAsync(member);
                                await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
                            }
                            // A change still pending is checked again after 300 ticks.
                            if ((App.ActiveProfile.PendingUpdateFlags & (PendingUpdate.Email | PendingUpdate.Password)) > 0)
                            {
                                App.CountDownToUpdateCheck = 300;
                            }
                        }
                        else
                        {
                            // The countdown is re-armed (300 ticks) when the member could not be
                            // read.
                            App.CountDownToUpdateCheck = 300;
                        }
                    }
                }
            }
        }

        static void UpdateTimeValues(long longTicks, string LastSymptomReportCode)
        {
            // Static so it can be called from the tick handler. The UI work is posted to the main
            // thread and reaches the controls through homePage.
            DateTime lastReportDateTime = new DateTime(longTicks);
            Device.BeginInvokeOnMainThread(() =>
            {
                homePage.JulianDateLabel.Text = Utilities.Calendar.ToJulian(DateTime.Now, "compact", true);
                // Afan Oromo users get the full om-ET date format. Everyone else gets a short
                // English format.
                homePage.GregorianDateLabel.Text = App.ActiveProfile.PreferredLanguage == "om" ? DateTime.Now.ToString("dddd MMMM d  yyyy", CultureInfo.CreateSpecificCulture("om-ET")) : DateTime.Now.ToString("ddd d MMM yyyy", CultureInfo.CreateSpecificCulture("en"));
                if (homePage.NextDailyReportLabel.IsVisible)
                {
                    string signal = "";
                    if (LastSymptomReportCode != null)
                    {
                        // The colour comes from the middle part of a three-part code. For example,
                        // "x-2-y" gives "2", which selects DarkOrange. Codes with any other number
                        // of parts leave the colour unchanged.
                        var split = LastSymptomReportCode.Split('-');
                        if (split.Length == 3)
                        {
                            signal = split[1];
                        }
                    }
                    if (signal.Length > 0)
                    {
                        switch (signal)
                        {
                            case "1":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.SeaGreen;
                                break;
                            case "2":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.DarkOrange;
                                break;
                            case "3":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.Tomato;
                                break;
                            case "9":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.OrangeRed;
                                break;
                            default:
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.DodgerBlue;
                                break;
                        }
                    }

                    TimeSpan difference = DateTime.Now.Subtract(lastReportDateTime);
                    double hs = difference.TotalHours;
                    // Elapsed-time tiers in hours: over 8766 (a year plus 6 h) shows "over a
                    // year". Over 2400 shows months of 720 h, for example 4800 h gives 6. Over 72
                    // shows whole days, for example 80 h gives 3. Over 24 shows days and hours,
                    // for example 50.5 h gives 2 and 2.
                    if (hs > (365 * 24 + 6))
                    {
                        homePage.SinceLastDailyReportLabel.Text = AppStrings.DailyReportSinceLastOverAYear;
                    }
                    else if (hs > 100 * 24)
                    {
                        homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastMonths, (int)(hs / (24 * 30)));
                    }
                    else if (hs > 3 * 24)
                    {
                        homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDays, (int)(hs / 24));
                    }
                    else if (hs > 24)
                    {
                        // When the remaining hours are 0, for example exactly 48.3 h gives d 2, h
                        // 0, only the days are shown.
                        int d = (int)hs / 24;
                        int h = (int)(hs - d * 24);
                        if (h == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDays, d);
                        }
                        else
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDaysHours, d, h);
                        }
                    }
                    else
                    {
                        // Example: hs 1.5125 gives h 1, m 30 (0.5125 × 60 = 30.75), s 45 (5445 mod
                        // 60), so hours and minutes are shown. The seconds appear only when both
                        // hours and minutes are 0.
                        int h = (int)hs;
                        int m = (int)((hs - h) * 60);
                        int s = (int)(hs * 3600 % 60);
                        if (h == 0 && m == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastSeconds, s);
                        }
                        else if (h == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastMinutes, m);
                        }
                        else if (m == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastHours, h);
                        }
                        else
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastHoursMinutes, h, m);
                        }
                    }
                }
            });
        }
    }
}
