/*
 * Runs enrolment of one person as a series of steps on one page: interface language, pilot-study
 * terms, app terms, name, date of birth with weight and height, contact details, health centre,
 * and finally the upload. RunProgressiveUserInterface hides every panel and shows the first step
 * whose AppSettings flag is still unset; for the health centre step the test is
 * App.BuildProfile.HealthCenterId. SetEnrolButton tags the proceed button with that step's name.
 * EnrolButton_Clicked dispatches on the tag to a Save method, which validates the panel, writes
 * into the shared App.BuildProfile, asks for confirmation, sets the step's flag and runs the steps
 * again. Once all steps are done, RegisterUser takes an id, saves the member to the cloud and
 * locally, and makes the device's first enrolled person the host member, so HostMemberId 0 marks
 * that first enrolment throughout the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Converters;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Storage;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Azure.Storage.Blobs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Console;
using Task = System.Threading.Tasks.Task;
using Lorveza.Com.THS.Enums;
using Calendar = Lorveza.Com.THS.Utilities.Calendar;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrolPage : ContentPage
    {
        /// <summary>
        /// Language of App.BuildProfile when the page was built; it is never updated afterwards, so
        /// any different choice made in the language step restarts navigation instead of moving on.
        /// </summary>
        string _langBefore;
        /// <summary>
        /// True while a tip from TipMessage.ShowTip may still be on screen; proceeding from the
        /// name or address step hides it with AppShell.HidePrompt and clears this flag.
        /// </summary>
        bool isTipShown;
        /// <summary>
        /// Read once at construction. In demo mode the entry handlers overwrite typed text with
        /// sample values, and saved name and address values are not copied back into the entries.
        /// </summary>
        bool _isDemoMode;
        /// <summary>
        /// Set by the first keystroke in any name entry; after that the name step stops copying the
        /// profile's stored names back into the entries, so typed text is not overwritten.
        /// </summary>
        bool _isNameEntryChanged;
        /// <summary>
        /// Number of profiles already stored locally, loaded in OnAppearing; demo mode uses it to
        /// pick the sample first name and to derive the sample date of birth.
        /// </summary>
        int _profileCount;
        /// <summary>
        /// Sample first names for demo mode, indexed by _profileCount: a count of 0 gives Jane, 1
        /// gives John, 2 gives Mary.
        /// </summary>
        string[] _demoProfileFirstNames = { "Jane", "John", "Mary", "Peter", "Ruth", "David", "Sara", "Daniel", "Hanna", "Samuel" };
        string _demoMiddleName = "Sample";
        string _demoLastName = "Doe";
        /// <summary>
        /// Keeps an added profile's demo telephone number from being filled in a second time after
        /// the field is cleared; RegisterUser resets it.
        /// </summary>
        bool _hasChangedDemoTelNumOnce;
        /// <summary>
        /// Fixed when the page is built. With it set, the last-name entry is hidden, not validated,
        /// and saved as an empty string.
        /// </summary>
        bool isEnglishPreferredLanguage;
        /// <summary>
        /// Health centre entries returned by DbHealthCenters, each carrying its id in square
        /// brackets. They are kept on the page, so returning to the step does not download them
        /// again.
        /// </summary>
        ObservableCollection<string> healthCentres;
        /// <summary>
        /// Set as soon as either yes/no vaccination radio button raises its change event;
        /// SaveVaxHistory refuses to go on until this is set.
        /// </summary>
        bool isYesNoTapped;
        /// <summary>
        /// Answer to the yes/no question. True makes the weeks since the first dose a required
        /// number.
        /// </summary>
        bool hadCovidVax;
        /// <summary>
        /// Set by SaveVaxHistory when the second-dose entry holds a number; it selects which
        /// second-dose wording the confirmation uses.
        /// </summary>
        bool had2ndCovidVax;
        /// <summary>
        /// Weeks parsed from the entries. In the confirmation, 0 and 1 each get their own wording,
        /// and larger values are formatted into the N-weeks text.
        /// </summary>
        int weeksSinceFirstVaccination;
        int weeksSinceSecondVaccination;

        /// <summary>
        /// Reads the starting language, the demo flag and the region list once. Later setting
        /// changes made while the page is alive are not picked up here.
        /// </summary>
        public EnrolPage()
        {
            InitializeComponent();

            // The language the person starts with; the language step compares the choice with it.
            _langBefore = App.BuildProfile.PreferredLanguage;
            _isDemoMode = AppSettings.IsDemoModeEnabled;
            // With English the last name is not asked for.
            isEnglishPreferredLanguage = App.BuildProfile.PreferredLanguage == "en";
            // Only the last name depends on the language. SaveNameDetails checks the same flag, so
            // an English profile is stored with an empty last name.
            LastName.IsVisible = !isEnglishPreferredLanguage;
            // The picker lists the regions for the interface language.
            // ContactRegion_SelectedIndexChanged stores the chosen position, not the region text,
            // in AppSettings.RegionIndex.
            ContactRegion.ItemsSource = Utils.Regions[AppStrings.AppLanguage];
        }

        /// <summary>
        /// The profile count is awaited before the first step is shown, so the demo handlers
        /// already have it when typing begins.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The demo names are picked by the number of profiles already on the device.
            _profileCount = await DbLocalAddedMembers.Instance.GetProfileCount();

            // Every appearance starts again from the first unfinished step, so a page that returns
            // after navigation resumes wherever the saved flags left off.
            await RunProgressiveUserInterface();
        }

        /// <summary>
        /// Chooses and shows the current step. Every panel is hidden first; then the else-if chain
        /// tests the step flags in a fixed order and runs only the first one still unset. Because
        /// the Save methods set those flags, calling this again after a confirmed save moves on by
        /// one step, and after a failed or cancelled save it shows the same step again.
        /// </summary>
        private async Task RunProgressiveUserInterface()
        {
            LanguagePanel.IsVisible = false;
            ConsentPanelPilot.IsVisible = false;
            ConsentPanelUsage.IsVisible = false;
            NameDetailsPanel.IsVisible = false;
            VitalStatPanel.IsVisible = false;
            AddressDetailsPanel.IsVisible = false;
            HealthCenterSelectionPanel.IsVisible = false;
            BusyIndicatorGettingHealthCentersPanel.IsVisible = false;
            ToHomePagePanel.IsVisible = false;
            AppUsageConsentLabel.IsVisible = false;
            // The logo shows on every step up to and including the app terms, and disappears once
            // they are accepted.
            LogoPanel.IsVisible = !AppSettings.IsConsentTermsAgreed;
            ButtonEnrolCancel.Text = AppStrings.Cancel;

            // Every later step writes straight into App.BuildProfile, so it has to exist before
            // any branch runs.
            if (App.BuildProfile == null)
            {
                App.BuildProfile = new AddedMember();
            }

            // A language change in EnrolButton_Clicked sets this marker before restarting
            // navigation; it is cleared on the next run of the steps, so the marker only covers
            // that single restart.
            if (!string.IsNullOrEmpty(App.IsToNavigateToAddProfilePage))
            {
                App.IsToNavigateToAddProfilePage = string.Empty;
            }

            // Language step: the om or am radio button is preselected when it matches the starting
            // language, and the English button for any other value.
            if (!AppSettings.IsLanguageSelected)
            {
                switch (_langBefore)
                {
                    case "om":
                        omLanguage.IsChecked = true;
                        break;
                    case "am":
                        amLanguage.IsChecked = true;
                        break;
                    default:
                        enLanguage.IsChecked = true;
                        break;
                }

                SetEnrolButton("LanguagePanel");
            }

            else if (!AppSettings.IsPilotTermsAgreed)
            {
                Title = AppStrings.PilotStudyTermsTitle;
                SetEnrolButton("ConsentPilot");

                // With no host member yet, this is the device's first enrolment. The panel turns
                // red and takes 0.6 of the screen height instead of 0.4 (480 or 320 units on an
                // 800-unit screen), and the cancel button is tagged StopInstall, so
                // EnrolCancelButton_Clicked exits the app instead of cancelling an added profile.
                if (AppSettings.HostMemberId == 0) // Stop app & alert user
                {
                    ConsentPanelPilot.BackgroundColor = Color.Red;
                    ButtonEnrolCancel.SetValue(CustomTag.TagProperty, "StopInstall");
                    ButtonEnrolCancel.Text = AppStrings.NoStop;
                    ConsentPanelPilot.HeightRequest = App.ScreenHeight * 0.6;
                }
                else
                    ConsentPanelPilot.HeightRequest = App.ScreenHeight * 0.4;
            }

            else if (!AppSettings.IsConsentTermsAgreed)
            {
                Title = AppStrings.PageTitleAppTerms;
                SetEnrolButton("ConsentPanel");

                // Only for the device's first enrolment does the panel get the FaintBlue
                // background from the app resources and show the usage-consent label.
                if (AppSettings.HostMemberId == 0) // Owner - Show AppTerms
                {
                    ConsentPanelUsage.BackgroundColor = (Color)Application.Current.Resources["FaintBlue"];
                    AppUsageConsentLabel.IsVisible = true;
                }
            }

            else if (!AppSettings.IsNameCompleted)
            {
                // Stored names are copied back only until the user types, and never in demo mode,
                // where the entry handlers supply sample names instead.
                if (!_isNameEntryChanged && !string.IsNullOrEmpty(App.BuildProfile.FirstName) && !_isDemoMode)
                {
                    FirstName.Text = App.BuildProfile.FirstName;
                    SecondName.Text = App.BuildProfile.SecondName;
                    LastName.Text = App.BuildProfile.LastName;
                }

                // The non-reporting check box is offered only when running on UWP.
                if (Device.RuntimePlatform == "UWP")
                {
                    NonReportingCheckBoxPanel.IsVisible = true;
                }

                Title = AppStrings.PageTitleFullName;
                SetEnrolButton("NameDetailsPanel");

                // The initial tip appears only while enrolling the device's first person. Its
                // result is kept so that proceeding can hide it.
                if (AppSettings.HostMemberId == 0)
                {
                    isTipShown = await TipMessage.ShowTip("InitialTip", App.BuildProfile.PreferredLanguage);
                }
            }

            else if (!AppSettings.IsVitalStatCompleted)
            {
                Title = AppStrings.PageTitleVitalStat;
                SwitchPublicContact.IsToggled = App.BuildProfile.IsInPublicContact;

                // Give a little time for the previous Panel Enrol buttons to disappear
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The inner panel is sized to the screen height less 200 units. The call is
                    // queued on the main thread behind the current work.
                    VitalStatPanelInner.HeightRequest = App.ScreenHeight - 200;
                    await Task.Delay(100);
                });

                SetEnrolButton("VitalStatPanel");

                // SaveVitalStats stores only a date that passed its checks, as day, month and year
                // joined by /, so the three parts go back into the day, month and year entries.
                if (!string.IsNullOrEmpty(App.BuildProfile.DateOfBirth))
                {
                    string[] dateParts = App.BuildProfile.DateOfBirth.Splits("/");
                    DoBDay.Text = dateParts[0];
                    DoBMonth.Text = dateParts[1];
                    DoBYear.Text = dateParts[2];
                }

                // Zero means the value was not entered or was skipped, so the entry is left as it
                // is.
                if (App.BuildProfile.Weight > 0.0)
                {
                    Weight.Text = $"{App.BuildProfile.Weight}";
                }

                if (App.BuildProfile.Height > 0.0)
                {
                    Height.Text = $"{App.BuildProfile.Height}";
                }

                // A calendar chosen earlier is restored. Otherwise an Amharic interface starts
                // with CalJulian checked, and other languages start with neither button checked.
                if (AppSettings.IsCalendarTypeSelected)
                {
                    if (AppSettings.IsDateJulianCalendar)
                    {
                        CalJulian.IsChecked = true;
                    }
                    else
                        CalWestern.IsChecked = true;

                    await Task.Delay(100);
                }
                else if (AppStrings.AppLanguage == "am")
                {
                    CalJulian.IsChecked = true;
                }

                if (AppSettings.IsGenderSelected)
                {
                    // Gender 0 is female and any other value male, the same mapping
                    // OnGenderRadioButtonChanged writes.
                    if (App.BuildProfile.Gender == 0)
                    {
                        GenderFemale.IsChecked = true;
                    }
                    else
                        GenderMale.IsChecked = true;

                    await Task.Delay(100);
                }
            }

            else if (!AppSettings.IsContactDetailsCompleted)
            {
                // Demo mode starts the address fields empty; typing in a field then fills in its
                // sample value.
                ContactHouseNo.Text = _isDemoMode ? string.Empty : App.BuildProfile.HouseNumber;
                ContactLocality.Text = _isDemoMode ? string.Empty : App.BuildProfile.Locality;
                ContactCityOrTown.Text = _isDemoMode ? string.Empty : App.BuildProfile.CityOrTown;
                ContactDistrict.Text = _isDemoMode ? string.Empty : App.BuildProfile.District;
                ContactZone.Text = _isDemoMode ? string.Empty : App.BuildProfile.Zone;
                // The region chosen before is kept; the first time, the sixth region is offered.
                ContactRegion.SelectedIndex = string.IsNullOrEmpty(App.BuildProfile.Region) ? 5 : AppSettings.RegionIndex;
                // The first enrolment shows the owner's number kept in AppSettings.OwnerTelNumber;
                // an added profile shows its own stored number.
                TelephoneNumber.Text = AppSettings.HostMemberId == 0 ? AppSettings.OwnerTelNumber : App.BuildProfile.TelNumber;

                Title = AppStrings.PageTitleContactDetails;
                SetEnrolButton("AddressDetailsPanel");
                await Task.Delay(500);
                // The add-telephone tip, shown after a half-second pause, appears only for added
                // profiles.
                if (AppSettings.HostMemberId > 0)
                {
                    isTipShown = await TipMessage.ShowTip("AddTelNum", App.BuildProfile.PreferredLanguage);
                }
            }

            else if (App.BuildProfile.HealthCenterId == 0)
            {
                // The list is downloaded only while it is missing or empty. A failed or empty
                // download leaves it empty, so the next run of this step tries again. Exceptions
                // from the download are swallowed, which has the same effect.
                if (healthCentres == null || healthCentres.Count == 0)
                {
                    try
                    {
                        // The indicator runs during the download; the surrounding busy panel is
                        // shown for the same span and hidden again before any failure alert.
                        using (new ActivityIndicatorScope(BusyIndicatorGettingHealthCenters, true))
                        {
                            BusyIndicatorGettingHealthCentersPanel.IsVisible = true;
                            await Task.Delay(1000);
                            (healthCentres, var selectedIndex) = await DbHealthCenters.Instance.GetKeyedHealthCentersAsync(string.Empty);
                            BusyIndicatorGettingHealthCentersPanel.IsVisible = false;

                            if (healthCentres == null || healthCentres.Count == 0)
                            {
                                await DisplayAlert(AppStrings.AppName, AppStrings.DownloadFailedNetworkProblem, AppStrings.OK);
                            }
                        }
                    }
                    catch (Exception) { }
                }

                // With entries, the first one is selected. This raises the picker's change event,
                // which stores that entry's id, so Proceed can succeed without the user touching
                // the picker.
                if (healthCentres != null && healthCentres.Count > 0)
                {
                    HealthCenter.ItemsSource = healthCentres;
                    HealthCenter.SelectedIndex = 0;
                    Title = AppStrings.PageTitleHealthCenter;
                    HealthCenterSelectionPanel.IsVisible = true;
                }

                // HealthCenterPanel has no case in SetEnrolButton, so only the buttons are set
                // there. The panel's visibility comes from the lines above, and it stays hidden
                // when nothing was downloaded.
                SetEnrolButton("HealthCenterPanel");
                await Task.Delay(100);
            }


            else if (!AppSettings.IsProfileSetupCompleted) // Upload all information gathered
            {
                // Reached once every step is done. RegisterUser runs the steps again itself only
                // after a completed registration, which then lands in the branch below.
                await RegisterUser();
            }

            else // Registered User - To HomePage
            {
                // Final state: the page offers only the way to the home page. Clearing
                // HasStartedAddingProfile also ends the privacy check-box requirement in
                // IsDataPrivacyConfirmed.
                AppSettings.IsProfileSetupCompleted = true;
                Title = AppStrings.ToHomePageTitle;
                ToHomePagePanel.IsVisible = true;
                AppSettings.HasStartedAddingProfile = false;
                ButtonEnrolCancel.IsVisible = false;
                ButtonEnrolProceed.IsVisible = false;
            }
        }

        /// <summary>
        /// Blocks the app-terms step only while a profile is being added and the privacy box is
        /// unticked; a first enrolment or a ticked box passes. The error label shown here is hidden
        /// again by OnCheckBoxCheckedChanged.
        /// </summary>
        private async Task<bool> IsDataPrivacyConfirmed()
        {
            if (AppSettings.HasStartedAddingProfile && !AppSettings.HasConsentedToDataPrivacy)
            {
                DataPrivacyConfirmErrorLabel.IsVisible = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Live feedback while typing names. Each error label is re-evaluated only while it is
        /// visible, so a hidden label stays hidden; SaveNameDetails is what shows them. In demo
        /// mode any keystroke replaces the field's text with its sample value.
        /// </summary>
        private void NameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not CustomEntry entry)
            {
                return;
            }

            _isNameEntryChanged = true;
            string? stringFirstName = string.Empty;
            string? stringSecondName = string.Empty;
            string? stringLastName = string.Empty;

            switch (entry.Tag)
            {
                case "FirstName":
                    if (_isDemoMode)
                    {
                        // Sample first name chosen by profile count, for example Mary when two
                        // profiles are already stored.
                        FirstName.Text = _demoProfileFirstNames[_profileCount];
                    }

                    // The trimmed, lower-cased copies are used only for the emptiness checks
                    // below; the entries keep the text as typed.
                    stringFirstName = FirstName.Text?.Trim()?.ToLower();

                    if (ErrorLabelFirstName.IsVisible)
                    {
                        ErrorLabelFirstName.IsVisible = string.IsNullOrEmpty(stringFirstName);
                    }

                    break;
                case "SecondName":
                    if (_isDemoMode)
                    {
                        SecondName.Text = _demoMiddleName;
                    }

                    stringSecondName = SecondName.Text?.Trim()?.ToLower();

                    if (ErrorLabelSecondName.IsVisible)
                    {
                        ErrorLabelSecondName.IsVisible = string.IsNullOrEmpty(stringSecondName);
                    }

                    break;
                case "LastName":
                    if (_isDemoMode)
                    {
                        LastName.Text = _demoLastName;
                    }

                    stringLastName = LastName.Text?.Trim()?.ToLower();

                    if (ErrorLabelLastName.IsVisible)
                    {
                        ErrorLabelLastName.IsVisible = string.IsNullOrEmpty(stringLastName);
                    }

                    break;
            }

            // The summary note, while showing, is re-evaluated over the untrimmed text of all
            // three name entries.
            if (NameAddressEntryIsIncomplete.IsVisible)
            {
                NameAddressEntryIsIncomplete.IsVisible = string.IsNullOrEmpty(FirstName.Text) || string.IsNullOrEmpty(SecondName.Text) || string.IsNullOrEmpty(LastName.Text);
            }
        }

        /// <summary>
        /// Same pattern as the name handler: labels are only re-evaluated while visible. isValidDOB
        /// requires all three trimmed date parts to be non-empty; it is computed before the switch
        /// so the summary check at the end has it for weight and height edits too.
        /// </summary>
        private void VitalStatEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not CustomEntry entry)
            {
                return;
            }

            string? stringWeight;
            string? stringHeight;
            bool isValidDOB = !string.IsNullOrEmpty(DoBDay.Text?.Trim()) && !string.IsNullOrEmpty(DoBMonth.Text?.Trim()) && !string.IsNullOrEmpty(DoBYear.Text?.Trim());

            switch (entry.Tag)
            {
                case "DateOfBirth":
                    if (_isDemoMode)
                    {
                        // Sample date derived from the profile count: a count of 0 gives
                        // 15/4/1974, and 1 gives 18/6/1985.
                        DoBDay.Text = $"{(_profileCount * 3) + 15}";
                        DoBMonth.Text = $"{(_profileCount * 2) + 4}";
                        DoBYear.Text = $"{1971 + (_profileCount * 11) + 3}";
                    }

                    string? stringDoBDay = DoBDay.Text?.Trim();
                    string? stringDoBMonth = DoBMonth.Text?.Trim();
                    string? stringDoBYear = DoBYear.Text?.Trim();
                    isValidDOB = !string.IsNullOrEmpty(stringDoBDay) && !string.IsNullOrEmpty(stringDoBMonth) && !string.IsNullOrEmpty(stringDoBYear);

                    if (ErrorLabelDateOfBirth.IsVisible)
                    {
                        ErrorLabelDateOfBirth.IsVisible = !isValidDOB;
                    }

                    if (ErrorLabelDoBTip.IsVisible)
                    {
                        ErrorLabelDoBTip.IsVisible = !isValidDOB;
                    }

                    break;
                case "Weight":
                    stringWeight = Weight.Text?.Trim();

                    if (ErrorLabelWeight.IsVisible)
                    {
                        ErrorLabelWeight.IsVisible = string.IsNullOrEmpty(stringWeight);
                    }

                    break;
                case "Height":
                    stringHeight = Height.Text?.Trim();

                    if (ErrorLabelHeight.IsVisible)
                    {
                        ErrorLabelHeight.IsVisible = string.IsNullOrEmpty(stringHeight);
                    }

                    break;
            }

            if (VitalStatEntryIsIncomplete.IsVisible)
            {
                // The summary also requires a calendar type, which only the calendar controls set.
                VitalStatEntryIsIncomplete.IsVisible = !isValidDOB || string.IsNullOrEmpty(Weight.Text) || string.IsNullOrEmpty(Height.Text) || !AppSettings.IsCalendarTypeSelected;
            }
        }

        /// <summary>
        /// A tag beginning with eth sets the Julian flag, and any other tag the western calendar.
        /// Either way the calendar counts as chosen and its error label is cleared.
        /// </summary>
        private void OnCalendarRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is not RadioButton rb)
            {
                return;
            }

            string? radioButtonTag = rb.GetValue(CustomTag.TagProperty)?.ToString();

            if (string.IsNullOrEmpty(radioButtonTag))
            {
                return;
            }

            AppSettings.IsDateJulianCalendar = radioButtonTag.StartsWith("eth");
            AppSettings.IsCalendarTypeSelected = true;
            ErrorLabelCalSelect.IsVisible = false;
        }

        /// <summary>
        /// A tag beginning with f stores gender 0 and any other tag 1; the step's restore code and
        /// the confirmation text read it back the same way.
        /// </summary>
        private void OnGenderRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is not RadioButton rb)
            {
                return;
            }

            string? radioButtonTag = rb.GetValue(CustomTag.TagProperty)?.ToString();
            if (string.IsNullOrEmpty(radioButtonTag))
            {
                return;
            }

            App.BuildProfile.Gender = radioButtonTag.StartsWith("f") ? (byte)0 : (byte)1;
            AppSettings.IsGenderSelected = true;
            ErrorLabelGender.IsVisible = false;
        }

        private void CalendarCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ShowCalendarSelectionInfo(e.Value);
        }

        /// <summary>
        /// Check-box alternative to the calendar radio buttons: checked means the Ethiopian
        /// calendar, stored as IsDateJulianCalendar true.
        /// </summary>
        private void ShowCalendarSelectionInfo(bool isEthiopianCalendar)
        {
            AppSettings.IsCalendarTypeSelected = true;
            AppSettings.IsDateJulianCalendar = isEthiopianCalendar;
        }

        private void ContactEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not CustomEntry entry)
            {
                return;
            }

            // Every field is read for the cross-field checks; the one that raised the event is
            // read again below, after any demo value is filled in.
            string? stringHouseNo = ContactHouseNo.Text?.Trim();
            string? stringLocality = ContactLocality.Text?.Trim();
            string? stringTown = ContactCityOrTown.Text?.Trim();
            string? stringDistrict = ContactDistrict.Text?.Trim();
            string? stringZone = ContactZone.Text?.Trim();
            string? stringRegion = ContactRegion.SelectedItem?.ToString();
            string? stringTelNumber = TelephoneNumber.Text?.Trim();

            // The rules here match SaveContactDetails: a house number is needed only when a town
            // is given, at least one of locality and town must be filled, and district, zone,
            // region and telephone are each required.
            switch (entry.Tag)
            {
                case "ContactHouseNo":
                    if (_isDemoMode)
                    {
                        ContactHouseNo.Text = "295";
                    }

                    stringHouseNo = ContactHouseNo.Text?.Trim();

                    if (ErrorLabelHouseNumber.IsVisible)
                    {
                        ErrorLabelHouseNumber.IsVisible = string.IsNullOrEmpty(stringHouseNo) && !string.IsNullOrEmpty(stringTown);
                    }

                    break;
                case "ContactLocality":
                    if (_isDemoMode)
                    {
                        ContactLocality.Text = App.BuildProfile.PreferredLanguage == "am" ? "10" : "Bole";
                    }

                    stringLocality = ContactLocality.Text?.Trim();

                    if (ErrorLabelLocality.IsVisible)
                    {
                        ErrorLabelLocality.IsVisible = string.IsNullOrEmpty(stringLocality);
                    }

                    break;
                case "ContactCityOrTown":
                    if (_isDemoMode)
                    {
                        ContactCityOrTown.Text = App.BuildProfile.PreferredLanguage == "am" ? "አዳማ" : "Adama City";
                    }

                    stringTown = ContactCityOrTown.Text?.Trim();

                    if (ErrorLabelTown.IsVisible)
                    {
                        ErrorLabelTown.IsVisible = string.IsNullOrEmpty(stringLocality) && string.IsNullOrEmpty(stringTown);
                    }

                    break;
                case "ContactDistrict":
                    if (_isDemoMode)
                    {
                        ContactDistrict.Text = App.BuildProfile.PreferredLanguage == "am" ? "አዳማ" : "Adama ";
                    }

                    stringDistrict = ContactDistrict.Text?.Trim();

                    if (ErrorLabelDistrict.IsVisible)
                    {
                        ErrorLabelDistrict.IsVisible = string.IsNullOrEmpty(stringDistrict);
                    }

                    break;
                case "ContactZone":
                    if (_isDemoMode)
                    {
                        ContactZone.Text = App.BuildProfile.PreferredLanguage == "am" ? "ምስራቅ ሸዋ" : "East Shawa";
                    }

                    stringZone = ContactZone.Text?.Trim();

                    if (ErrorLabelZone.IsVisible)
                    {
                        ErrorLabelZone.IsVisible = string.IsNullOrEmpty(stringZone);
                    }

                    break;
                case "TelephoneNumber":
                default:
                    // The demo number goes only into an empty field, and for an added profile only
                    // the first time, so clearing it afterwards leaves it empty.
                    if (_isDemoMode && string.IsNullOrEmpty(TelephoneNumber.Text))
                    {
                        if (AppSettings.HostMemberId == 0)
                        {
                            TelephoneNumber.Text = "099 999 9999";
                        }
                        else
                        {
                            if (!_hasChangedDemoTelNumOnce)
                            {
                                TelephoneNumber.Text = "099 999 9999";
                                _hasChangedDemoTelNumOnce = true;
                            }
                        }
                    }

                    stringTelNumber = TelephoneNumber.Text?.Trim();

                    if (stringTelNumber != null)
                    {
                        // Validate telephonenumber or a 9 or 10 digit number
                        Match re_full = Regex.Match(stringTelNumber, @"(251)(\d{2})(\d{3})(\d{4})$");
                        Match re_space = Regex.Match(stringTelNumber, @"^0(\d{2})(\d{3})(\d{4})$");

                        // Text ending in 251 followed by nine digits is respaced, e.g.
                        // 251912345678 or +251912345678 becomes +251 91 234 5678, and ten digits
                        // beginning with 0 become 091 234 5678. Setting Text raises this handler
                        // again, but the spaced result matches neither pattern, so it is left
                        // alone. Any other text is kept as typed.
                        if (re_full.Success)
                        {
                            TelephoneNumber.Text = "+" + re_full.Groups[1].Value + " " + re_full.Groups[2].Value + " " + re_full.Groups[3].Value + " " + re_full.Groups[4].Value;
                        }
                        else if (re_space.Success)
                        {
                            TelephoneNumber.Text = "0" + re_space.Groups[1].Value + " " + re_space.Groups[2].Value + " " + re_space.Groups[3].Value;
                        }

                        stringTelNumber = TelephoneNumber.Text;
                    }

                    if (ErrorLabelTelephone.IsVisible)
                    {
                        ErrorLabelTelephone.IsVisible = string.IsNullOrEmpty(stringTelNumber);
                    }

                    break;
            }

            if (ContactEntryIsIncomplete.IsVisible)
            {
                // The summary note, while showing, applies the same cross-field rules to the
                // values read at the start, with the field that raised the event read again after
                // any demo fill.
                ContactEntryIsIncomplete.IsVisible = (string.IsNullOrEmpty(stringHouseNo) && !string.IsNullOrEmpty(stringTown)) ||
                    (string.IsNullOrEmpty(stringLocality) && string.IsNullOrEmpty(stringTown))
                    || string.IsNullOrEmpty(stringDistrict) || string.IsNullOrEmpty(stringZone) || string.IsNullOrEmpty(stringRegion) || string.IsNullOrEmpty(stringTelNumber);
            }
        }

        private async void ToHomePageButton_Clicked(object sender, EventArgs e)
        {
            // Leaves enrolment by restarting the app's home navigation.
            App.Instance.RestartHomeNavigation();
        }

        private async void Profile_Clicked(object sender, EventArgs e)
        {
        }

        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is not CheckBox cb)
            {
                return;
            }

            // Records the data-privacy consent that IsDataPrivacyConfirmed reads; unticking the
            // box also hides the error label.
            AppSettings.HasConsentedToDataPrivacy = cb.IsChecked;
            DataPrivacyConfirmErrorLabel.IsVisible = false;
        }

        private void OnLangUiRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is not RadioButton rb)
            {
                return;
            }

            // Only the newly checked button counts. The first two characters of its tag become the
            // profile language, so a tag beginning am sets am.
            if (!e.Value)
            {
                return;
            }

            string? radioButtonTag = rb.GetValue(CustomTag.TagProperty)?.ToString();

            if (string.IsNullOrEmpty(radioButtonTag))
            {
                return;
            }

            App.BuildProfile.PreferredLanguage = radioButtonTag.Substring(0, 2);
        }

        private void ContactRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = (sender as Picker).SelectedIndex;

            // -1 means the picker has no selection, so the stored index is left unchanged.
            if (selectedIndex == -1) { return; }

            AppSettings.RegionIndex = selectedIndex;
        }

        private void SetEnrolButton(string panelName, bool showCancelButton = false)
        {
            this.ButtonEnrolProceed.IsVisible = true;
            // Cancel appears when requested, or whenever a host member exists, that is, while an
            // added profile is enrolled; for the device's first enrolment it is hidden unless
            // requested.
            this.ButtonEnrolCancel.IsVisible = showCancelButton || AppSettings.HostMemberId > 0;

            this.ButtonEnrolProceed.SetValue(CustomTag.TagProperty, panelName);
            this.ButtonEnrolProceed.Text = AppStrings.Proceed;

            // Only the listed panels are made visible here. A name without a case, such as
            // HealthCenterPanel, only sets the button tag and text.
            switch (panelName)
            {
                case "LanguagePanel":
                    this.LanguagePanel.IsVisible = true;
                    break;
                case "ConsentPilot":
                    this.ConsentPanelPilot.IsVisible = true;
                    this.ButtonEnrolProceed.Text = AppStrings.YesIAgree;
                    this.ButtonEnrolProceed.SetValue(CustomTag.TagProperty, "ConsentPilot");
                    break;
                case "ConsentPanel":
                    this.ConsentPanelUsage.IsVisible = true;
                    this.ButtonEnrolProceed.Text = AppStrings.YesIAgree;
                    this.ButtonEnrolProceed.SetValue(CustomTag.TagProperty, "ConsentPanel");
                    break;
                case "NameDetailsPanel":
                    this.NameDetailsPanel.IsVisible = true;
                    break;
                case "VitalStatPanel":
                    this.VitalStatPanel.IsVisible = true;
                    break;
                case "AddressDetailsPanel":
                    this.AddressDetailsPanel.IsVisible = true;
                    break;
                case "VaxHistoryPanel":
                    this.VaxHistoryPanel.IsVisible = true;
                    break;
            }
        }

        private async void EnrolButton_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button is null)
            {
                return;
            }

            // Both buttons stay hidden while the step runs, so a second tap cannot start it again
            // during the awaits. SetEnrolButton, called by the next run of the steps, or the error
            // branches below make them visible again.
            this.ButtonEnrolCancel.IsVisible = false;
            this.ButtonEnrolProceed.IsVisible = false;

            string tagStr = button.GetValue(CustomTag.TagProperty)?.ToString();
            switch (tagStr)
            {
                case "LanguagePanel":
                    AppSettings.IsLanguageSelected = true;
                    // The language flag is set first. A different choice restarts navigation with
                    // the new interface language, and the restarted page then skips straight past
                    // this step.
                    if (App.BuildProfile.PreferredLanguage != this._langBefore)
                    {
                        App.UserInterfaceLanguage = App.BuildProfile.PreferredLanguage;
                        App.IsToNavigateToAddProfilePage = "LanguageChangeOnAddProfile";
                        App.Instance.RestartHomeNavigation(IsToSetUi: true, false);
                    }
                    else
                    {
                        await this.RunProgressiveUserInterface();
                    }
                    break;
                case "ConsentPilot":
                    // Agreeing to the pilot terms needs no further check; the steps move on at
                    // once.
                    AppSettings.IsPilotTermsAgreed = true;
                    await this.RunProgressiveUserInterface();
                    break;
                case "ConsentPanel":
                    // The terms flag is set before the privacy check. When the check fails, the
                    // same panel stays up and its buttons are shown again.
                    AppSettings.IsConsentTermsAgreed = true;
                    if (await this.IsDataPrivacyConfirmed())
                    {
                        await this.RunProgressiveUserInterface();
                    }
                    else
                    {
                        this.ButtonEnrolCancel.IsVisible = true;
                        this.ButtonEnrolProceed.IsVisible = true;
                    }
                    break;
                case "NameDetailsPanel":
                    if (this.isTipShown)
                    {
                        AppShell.HidePrompt();
                    }
                    this.isTipShown = false;

                    if (await this.SaveNameDetails())
                    {
                        await this.RunProgressiveUserInterface();
                    }
                    else
                    {
                        // Validation failed, so the name panel is set up again, this time with a
                        // cancel button even for the first enrolment.
                        this.SetEnrolButton("NameDetailsPanel", showCancelButton: true);
                    }
                    break;
                case "VitalStatPanel":
                    // SaveVitalStats, SaveContactDetails and SaveVaxHistory each run the steps
                    // again themselves.
                    await this.SaveVitalStats();
                    break;
                case "AddressDetailsPanel":
                    if (this.isTipShown)
                    {
                        AppShell.HidePrompt();
                    }
                    this.isTipShown = false;

                    await this.SaveContactDetails();
                    break;
                case "VaxHistoryPanel":
                    await this.SaveVaxHistory();
                    break;
                case "HealthCenterPanel":
                    // With no centre chosen, the error label is shown and the same step comes
                    // back; otherwise the steps move on to registration.
                    if (App.BuildProfile.HealthCenterId == 0)
                    {
                        this.ErrorLabelHealthCenter.IsVisible = true;
                    }
                    await this.RunProgressiveUserInterface();
                    break;
                default:
                    break;
            }

            await Task.Delay(100);
        }

        private void EnrolCancelButton_Clicked(object sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }
            string tagStr = button.GetValue(CustomTag.TagProperty)?.ToString();
            // StopInstall is the tag the first enrolment's pilot step gives this button. Any other
            // tag cancels adding a person.
            if (tagStr == "StopInstall")
            {
                DependencyService.Get<IExitApplication>()?.ExitApp();
            }
            else
            {
                Profile.CancelAddPerson();
            }
        }

        private async void HealthCenter_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            if (picker.SelectedIndex == -1)
            {
                return;
            }

            if (picker.SelectedItem is null)
            {
                return;
            }

            string selected = picker.SelectedItem.ToString();
            // The id is the first bracketed number in the entry text, so an entry ending in [42]
            // gives 42. Entries without one are ignored, and the full text is stored as the
            // centre's name.
            Match selectedItemId = Regex.Match(selected, @"\[(\d+)\]");
            if (!selectedItemId.Success)
            {
                return;
            }

            if (!int.TryParse(selectedItemId.Groups[1].Value, out int hCenterId))
            {
                return;
            }

            App.BuildProfile.HealthCenterId = hCenterId;
            App.BuildProfile.HealthCenterName = selected;
        }

        private void IsNotSocialDistanced_Toggled(object sender, ToggledEventArgs e)
        {
            // Written straight to the profile, and restored into the switch when the vital-stats
            // step is shown again.
            App.BuildProfile.IsInPublicContact = e.Value;
        }

        /// <summary>
        /// Validates the names, title-cases them and asks for confirmation. It returns false only
        /// when validation fails. A cancelled confirmation still returns true but leaves
        /// IsNameCompleted unset, so the next run of the steps shows the name panel again.
        /// </summary>
        private async Task<bool> SaveNameDetails()
        {
            string firstName = this.FirstName.Text?.Trim();
            string secondName = this.SecondName.Text?.Trim();
            string lastName = this.isEnglishPreferredLanguage ? string.Empty : this.LastName.Text?.Trim();
            // First and second names are always required; the last name only when the interface is
            // not English.
            if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(secondName) || (string.IsNullOrEmpty(lastName) && !this.isEnglishPreferredLanguage))
            {
                this.ErrorLabelFirstName.IsVisible = string.IsNullOrEmpty(firstName);
                this.ErrorLabelSecondName.IsVisible = string.IsNullOrEmpty(secondName);
                this.ErrorLabelLastName.IsVisible = !this.isEnglishPreferredLanguage && string.IsNullOrEmpty(lastName);
                this.NameAddressEntryIsIncomplete.IsVisible = true;
                return false;
            }

            // Lower-casing first makes ToTitleCase capitalise each word fully, so jOHN becomes
            // John.
            firstName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(firstName.ToLower());
            secondName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(secondName.ToLower());
            if (!this.isEnglishPreferredLanguage)
            {
                lastName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(lastName.ToLower());
            }

            // A name must be 2 to 30 characters, each either a character in the range ሀ to ᎏ or an
            // ASCII letter. Spaces, hyphens and apostrophes are rejected.
            if (!Regex.IsMatch(firstName, "^([ሀ-ᎏ]|[a-zA-Z]){2,30}$"))
            {
                await this.DisplayAlert(string.Format(AppStrings.NameIsInvalid, AppStrings.FirstName), string.Format(AppStrings.NameInvalidityInfo, AppStrings.PleaseCorrectAndTryAgain), AppStrings.OK); 
                return false;
            }

            if (!Regex.IsMatch(secondName, "^([ሀ-ᎏ]|[a-zA-Z]){2,30}$"))
            {
                await this.DisplayAlert(string.Format(AppStrings.NameIsInvalid, AppStrings.SecondName), string.Format(AppStrings.NameInvalidityInfo, AppStrings.PleaseCorrectAndTryAgain), AppStrings.OK);
                return false;
            }

            if (!this.isEnglishPreferredLanguage && !Regex.IsMatch(lastName, "^([ሀ-ᎏ]|[a-zA-Z]){2,30}$"))
            {
                await this.DisplayAlert(string.Format(AppStrings.NameIsInvalid, AppStrings.LastName), string.Format(AppStrings.NameInvalidityInfo, AppStrings.PleaseCorrectAndTryAgain), AppStrings.OK);
                return false;
            }

            // The corrected spellings are written back, so a cancelled confirmation shows them in
            // the entries.
            this.FirstName.Text = firstName;
            this.SecondName.Text = secondName;
            this.LastName.Text = lastName;
            if (await this.DisplayAlert($"{firstName} {secondName} {lastName}", string.Format(AppStrings.ConfirmFullName, $"{firstName} {secondName} {lastName}") + AppStrings.ConfirmFullNameTrail, AppStrings.OK, AppStrings.Cancel))
            {
                // The toolbar item ends up showing the confirmed first name.
                this.ProfileToolBarItem.Text = App.BuildProfile.FirstName;
                App.BuildProfile.FirstName = firstName;
                App.BuildProfile.SecondName = secondName;
                App.BuildProfile.LastName = lastName;
                this.ProfileToolBarItem.Text = App.BuildProfile.FirstName;
                AppSettings.IsNameCompleted = true;
            }

            return true;
        }

        /// <summary>
        /// Validates date of birth, weight and height, counting every problem in moreErrorCount.
        /// Any problem shows the step again; otherwise it confirms the values, worded with the
        /// computed age.
        /// </summary>
        private async Task SaveVitalStats()
        {
            // The stored values are cleared first, so only values that pass the checks below are
            // written back into the profile.
            App.BuildProfile.DateOfBirth = string.Empty;
            App.BuildProfile.Weight = 0.0;
            App.BuildProfile.Height = 0.0;
            string dDay = this.DoBDay.Text?.Trim();
            string dMonth = this.DoBMonth.Text?.Trim();
            string dYear = this.DoBYear.Text?.Trim();
            bool areAllDoBMonthDayYearSet = !string.IsNullOrEmpty(dDay)
                    && !string.IsNullOrEmpty(dMonth)
                    && !string.IsNullOrEmpty(dYear);
            // The parts are joined even when some are empty, so dateOfBirth is never empty. A
            // missing part gives text such as 5//1990, which fails the pattern below and shows the
            // date tip.
            string dateOfBirth = dDay + "/" + dMonth + "/" + dYear;
            string weight = this.Weight.Text?.Trim();
            string height = this.Height.Text?.Trim();

            // Missing calendar or gender is flagged here; the required-field check below treats
            // both as errors.
            this.ErrorLabelCalSelect.IsVisible = !AppSettings.IsCalendarTypeSelected;
            this.ErrorLabelGender.IsVisible = !AppSettings.IsGenderSelected;
            int moreErrorCount = 0;
            // In demo mode weight and height may be left empty, while date of birth, calendar
            // type and gender are always required.
            if (!areAllDoBMonthDayYearSet || !AppSettings.IsCalendarTypeSelected || !AppSettings.IsGenderSelected
                || (!_isDemoMode && (string.IsNullOrEmpty(weight) || string.IsNullOrEmpty(height))))
            {
                this.ErrorLabelDateOfBirth.IsVisible = !areAllDoBMonthDayYearSet;
                this.ErrorLabelWeight.IsVisible = string.IsNullOrEmpty(weight);
                this.ErrorLabelHeight.IsVisible = string.IsNullOrEmpty(height);
                this.VitalStatEntryIsIncomplete.IsVisible = true;
                moreErrorCount++;
            }


            double heightCm = 0.0;
            double weightKg = 0.0;
            int age = 0;
            // Stays at the current time unless a valid date is parsed below; the age wording is
            // computed only when there were no errors.
            DateTime dateObj = DateTime.Now;

            // weight and height
            if (!string.IsNullOrEmpty(weight) && !double.TryParse(weight, out weightKg))
            {
                // Text that does not parse as a double counts as an error here and again in the
                // range check below.
                this.ErrorLabelWeight.IsVisible = true;
                moreErrorCount++;
            }

            if (!string.IsNullOrEmpty(height) && !double.TryParse(height, out heightCm))
            {
                this.ErrorLabelHeight.IsVisible = true;
                moreErrorCount++;
            }

            // DoB
            string[] dtparts = dateOfBirth?.Trim()?.Replace(" ", string.Empty)?.Split('/');
            // Day and month may have one or two digits, and the year must be from 1900 to 2099, so
            // both 2/1/2010 and 02/01/2010 pass.
            if (!string.IsNullOrEmpty(dateOfBirth) && !Regex.IsMatch(dateOfBirth, @"^\d{1,2}/\d{1,2}/(19|20)\d{2}$"))
            {
                this.ErrorLabelDoBTip.IsVisible = true;
                moreErrorCount++;
            }

            // 02 01 2010 or 2 1 2010
            else if (!string.IsNullOrEmpty(dateOfBirth) && Regex.IsMatch(dateOfBirth, @"^\d{1,2}/\d{1,2}/(19|20)\d{2}$"))
            {
                // IsValidDate checks the date in the chosen calendar and returns the text to
                // parse. That text is parsed with the en-GB culture, which reads the day before
                // the month, so 03/04/2010 is 3 April.
                var (dateParsed, dateString, message) = Calendar.IsValidDate(dateOfBirth, AppSettings.IsDateJulianCalendar);
                if (!dateParsed)
                {
                    moreErrorCount++;
                    var todayInCalType = AppSettings.IsDateJulianCalendar ? Calendar.ToJulian(DateTime.Now) : DateTime.Now.ToString("d/M/yyyy");
                    // A null date string with a failed parse is reported as a year without a sixth
                    // last day, using the year part of the entry; any other failure shows today's
                    // date in the chosen calendar as a guide.
                    if (dateString is null)
                    {
                        await this.DisplayAlert(AppStrings.DateEntryInvalid, string.Format(AppStrings.YearXHasNoLast6thDay, dtparts[2]), AppStrings.OK);
                    }
                    else
                    {
                        await this.DisplayAlert(AppStrings.DateEntryInvalid, string.Format(AppStrings.DateEntryInvalidMore, todayInCalType), AppStrings.OK);
                    }
                }
                else
                {
                    var provider = CultureInfo.CreateSpecificCulture("en-GB");
                    if (DateTime.TryParse(dateString, provider, DateTimeStyles.None, out dateObj))
                    {
                        // A birth date later than now is rejected.
                        if (DateTime.Now < dateObj)
                        {
                            moreErrorCount++;
                            await this.DisplayAlert(AppStrings.DoBInvalid, AppStrings.DoBInvalidMore, AppStrings.OK);
                        }
                        else
                        {
                            // Age is a difference of calendar years only, so someone born late in
                            // December counts a year older from the first of January; it is used
                            // for the 122 limit and for the year wording in the confirmation from
                            // 36 months on.
                            age = DateTime.Today.Year - dateObj.Year;
                            // Above 122 years of calendar difference the date is rejected.
                            // Otherwise the entered text, in the chosen calendar, is what gets
                            // stored.
                            if (age > 122)
                            {
                                moreErrorCount++;
                                await this.DisplayAlert(AppStrings.AgeInvalid, string.Format(AppStrings.AgeInvalidMore, age), AppStrings.OK);
                            }
                            else
                            {
                                App.BuildProfile.DateOfBirth = dateOfBirth;
                            }
                        }
                    }
                }
            }

            // weight 
            if (!string.IsNullOrEmpty(weight) && weight != "0")
            {
                // Weight must be from 1.0 to 635.0. The exact text 0 means skipped and is neither
                // checked nor stored, but 0.0 parses to 0 and is rejected.
                if (weightKg < 1.0 || weightKg > 635.0)
                {
                    moreErrorCount++;
                    await this.DisplayAlert(AppStrings.WeightEntryInvalid, AppStrings.WeightEntryInvalidMore, AppStrings.OK);
                }
            }

            // Stored only when in range; otherwise the profile weight stays at the 0 set at the
            // start.
            if (!string.IsNullOrEmpty(weight) && weight != "0" && weightKg >= 1.0 && weightKg <= 635.0)
            {
                App.BuildProfile.Weight = weightKg;
            }

            // height 
            if (!string.IsNullOrEmpty(height) && height != "0")
            {
                // Height must be from 45.0 to 275.0, with the same handling of 0 as weight.
                if (heightCm < 45.0 || heightCm > 275.0)
                {
                    moreErrorCount++;
                    await this.DisplayAlert(AppStrings.HeightEntryInvalid, AppStrings.HeightEntryInvalidMore, AppStrings.OK);
                }
            }

            if (!string.IsNullOrEmpty(height) && height != "0" && heightCm >= 45.0 && heightCm <= 275.0)
            {
                App.BuildProfile.Height = heightCm;
            }

            // Any error shows this step again, with the entries still holding what was typed.
            if (moreErrorCount > 0)
            {
                await this.RunProgressiveUserInterface();
            }
            else
            {
                string genderStr = App.BuildProfile.Gender == 0 ? AppStrings.GenderFemale : AppStrings.GenderMale;
                // A weight or height of 0, skipped with the text 0 or left empty in demo mode,
                // shows as SkippedForNow.
                string weightStr = weightKg == 0 ? AppStrings.SkippedForNow : $"{weightKg}";
                string heightStr = heightCm == 0 ? AppStrings.SkippedForNow : $"{heightCm}";
                string ageStr = $"{age}";
                // The wording is driven by days since the birth date; weeks and months are whole
                // 7-day and 30-day blocks, so 400 days are 57 weeks and 13 months.
                int ageInDays = (int)(DateTime.Today - dateObj).TotalDays;
                int ageInWeeks = ageInDays / 7;
                int ageInMonths = ageInDays / 30;
                // Below 36 months the years shown are the whole years of those months, so they
                // agree with the leftover months beside them.
                if (ageInMonths < 36)
                    age = ageInMonths / 12;
                // Under 21 days the age is shown in days, under 8 weeks in weeks, under 12 months
                // in months, at exactly 12 months as one year, from 13 to 35 months as years plus
                // leftover months, and beyond that in calendar years. So 50 days give 7 weeks, 400
                // days give 1 year and 1 month, and 800 days give 2 years and 2 months.
                if (ageInDays < 21)
                {
                    ageStr = string.Format(AppStrings.AgeDays, ageInDays);
                }
                else if (ageInWeeks < 8)
                {
                    ageStr = string.Format(AppStrings.AgeWeeks, ageInWeeks);
                }
                else if (ageInMonths < 12)
                {
                    ageStr = string.Format(AppStrings.AgeMonths, ageInMonths);
                }
                else if (ageInMonths == 12)
                {
                    ageStr = string.Format(AppStrings.AgeYear, age);
                }
                else if (ageInMonths < 24)
                {
                    int ageInMonthsInRemainder = ageInMonths % 12;
                    if (ageInMonthsInRemainder == 0)
                    {
                        ageStr = string.Format(AppStrings.AgeYear, age);
                    }
                    else if (ageInMonthsInRemainder == 1)
                    {
                        ageStr = string.Format(AppStrings.AgeYear, age) + ", " + string.Format(AppStrings.AgeMonth, ageInMonthsInRemainder);
                    }
                    else
                    {
                        ageStr = string.Format(AppStrings.AgeYear, age) + ", " + string.Format(AppStrings.AgeMonths, ageInMonthsInRemainder);
                    }
                }
                else if (ageInMonths < 36)
                {
                    int ageInMonthsInRemainder = ageInMonths % 12;
                    if (ageInMonthsInRemainder == 0)
                    {
                        ageStr = string.Format(AppStrings.AgeYears, age);
                    }
                    else if (ageInMonthsInRemainder == 1)
                    {
                        ageStr = string.Format(AppStrings.AgeYears, age) + ", " + string.Format(AppStrings.AgeMonth, ageInMonthsInRemainder);
                    }
                    else
                    {
                        ageStr = string.Format(AppStrings.AgeYears, age) + ", " + string.Format(AppStrings.AgeMonths, ageInMonthsInRemainder);
                    }
                }
                else
                {
                    ageStr = string.Format(AppStrings.AgeYears, age);
                }

                // The confirmation shows the entry as typed together with its long form in the
                // chosen calendar.
                string longBirthDate = Calendar.GetLongDate(dateOfBirth, AppSettings.IsDateJulianCalendar);
                // OK completes the step. Both answers run the steps again after a short pause, so
                // Cancel shows the panel again, refilled from the values just stored.
                if (await (this.DisplayAlert(AppStrings.ConfirmVitalStatsTitle, string.Format(AppStrings.ConfirmVitalStats, dateOfBirth, longBirthDate, ageStr, genderStr, weightStr, heightStr), AppStrings.OK, AppStrings.Cancel)))
                {
                    AppSettings.IsVitalStatCompleted = true;
                }

                await Task.Delay(250);
                await this.RunProgressiveUserInterface();
            }
        }

        /// <summary>
        /// Copies the address into the profile, validates it and confirms it. It always runs the
        /// steps again: a confirmed address moves on to the health centre, and anything else brings
        /// the address panel back.
        /// </summary>
        private async Task SaveContactDetails()
        {
            // Null texts become empty so the Trim calls below cannot fail.
            this.ContactHouseNo.Text ??= string.Empty;
            this.ContactLocality.Text ??= string.Empty;
            this.ContactCityOrTown.Text ??= string.Empty;
            this.ContactDistrict.Text ??= string.Empty;
            this.ContactZone.Text ??= string.Empty;
            this.TelephoneNumber.Text ??= string.Empty;
            App.BuildProfile.HouseNumber = this.ContactHouseNo.Text.Trim();
            // Locality, town, district and zone are title-cased; house number and telephone are
            // kept as typed apart from trimming.
            App.BuildProfile.Locality = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactLocality.Text.Trim());
            App.BuildProfile.CityOrTown = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactCityOrTown.Text.Trim());
            App.BuildProfile.District = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactDistrict.Text.Trim());
            App.BuildProfile.Zone = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactZone.Text.Trim());
            App.BuildProfile.Region = this.ContactRegion.SelectedItem?.ToString();
            App.BuildProfile.TelNumber = this.TelephoneNumber.Text.Trim();
            // The owner's number is saved to settings before validation, so the address step shows
            // it again even after a failed check.
            if (AppSettings.HostMemberId == 0)
            {
                AppSettings.OwnerTelNumber = App.BuildProfile.TelNumber;
            }

            int someErrors = 0;
            // Same rules as ContactEntry_TextChanged, applied to the stored profile values; every
            // label is set here, whether it is true or false.
            if ((string.IsNullOrEmpty(App.BuildProfile.HouseNumber) && !string.IsNullOrEmpty(App.BuildProfile.CityOrTown)) ||
                ((      // town or locality must be set
                (string.IsNullOrEmpty(App.BuildProfile.Locality) && string.IsNullOrEmpty(App.BuildProfile.CityOrTown))
                || string.IsNullOrEmpty(App.BuildProfile.District)
                || string.IsNullOrEmpty(App.BuildProfile.Zone)
                || string.IsNullOrEmpty(App.BuildProfile.Region)
                || string.IsNullOrEmpty(App.BuildProfile.TelNumber)
                )))
            {
                this.ErrorLabelHouseNumber.IsVisible = string.IsNullOrEmpty(App.BuildProfile.HouseNumber) && !string.IsNullOrEmpty(App.BuildProfile.CityOrTown);
                this.ErrorLabelLocality.IsVisible = string.IsNullOrEmpty(App.BuildProfile.Locality) && string.IsNullOrEmpty(App.BuildProfile.CityOrTown);
                this.ErrorLabelTown.IsVisible = string.IsNullOrEmpty(App.BuildProfile.Locality) && string.IsNullOrEmpty(App.BuildProfile.CityOrTown);
                this.ErrorLabelDistrict.IsVisible = string.IsNullOrEmpty(App.BuildProfile.District);
                this.ErrorLabelZone.IsVisible = string.IsNullOrEmpty(App.BuildProfile.Zone);
                this.ErrorLabelTelephone.IsVisible = string.IsNullOrEmpty(App.BuildProfile.TelNumber);

                this.ContactEntryIsIncomplete.IsVisible = true;
                someErrors++;
            }

            if (someErrors == 0)
            {
                // Only non-empty fields appear in the confirmation, each on its own line, and the
                // telephone number always comes last after a blank line.
                string addressToDisplay = string.Empty;
                if (!string.IsNullOrEmpty(App.BuildProfile.HouseNumber))
                {
                    addressToDisplay += AppStrings.ContactHouseNo + " " + App.BuildProfile.HouseNumber + "\n";
                }
                if (!string.IsNullOrEmpty(App.BuildProfile.Locality))
                {
                    addressToDisplay += AppStrings.ContactLocality + " " + App.BuildProfile.Locality + "\n";
                }
                if (!string.IsNullOrEmpty(App.BuildProfile.CityOrTown))
                {
                    addressToDisplay += AppStrings.ContactCityOrTown + " " + App.BuildProfile.CityOrTown + "\n";
                }
                if (!string.IsNullOrEmpty(App.BuildProfile.District))
                {
                    addressToDisplay += AppStrings.ContactDistrict + " " + App.BuildProfile.District + "\n";
                }
                if (!string.IsNullOrEmpty(App.BuildProfile.Zone))
                {
                    App.BuildProfile.Zone = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(App.BuildProfile.Zone);
                    addressToDisplay += AppStrings.ContactZone + " " + App.BuildProfile.Zone + "\n";
                }
                if (!string.IsNullOrEmpty(App.BuildProfile.Region))
                {
                    addressToDisplay += AppStrings.ContactRegion + " " + App.BuildProfile.Region + "\n";
                }

                addressToDisplay += "\n" + AppStrings.TelephoneNumber + " " + App.BuildProfile.TelNumber + "\n";

                await Task.Delay(50);
                // The confirmation reuses the vital-stats title. OK is the only way this step
                // becomes complete.
                if (await (this.DisplayAlert(AppStrings.ConfirmVitalStatsTitle, addressToDisplay, AppStrings.OK, AppStrings.Cancel)))
                {
                    AppSettings.IsContactDetailsCompleted = true;
                    this.ButtonEnrolCancel.IsVisible = false;
                    // The device's time zone is recorded only if none has been stored yet.
                    if (string.IsNullOrEmpty(AppSettings.TimeZoneName))
                    {
                        AppSettings.TimeZoneName = TimeZoneInfo.Local.Id;
                    }

                    this.AddressDetailsPanel.IsVisible = false;

                    if (App.IsReRunnigEnrol)
                    {
                        App.IsReRunnigEnrol = false;
                    }
                }
            }

            await this.RunProgressiveUserInterface();
        }

		#region progressive UI: Vaccine history
		/// <summary>
		/// Checks the vaccination answers, building a confirmation from them. Yes completes the
		/// step and hides its panel; any error or No leaves it open. The steps run again in every
		/// case.
		/// </summary>
		private async Task SaveVaxHistory()
		{
			int errorCount = 0;
			if (!isYesNoTapped)
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.CovidVaxPleaseAnswerYesNo, AppStrings.OK);
				errorCount++;
			}

			var weeksSinceFirstVax = EntryWeeksSinceFirstVax.Text?.Trim();
			var weeksSinceSecondVax = EntryWeeksSinceSecondVax.Text?.Trim();

			// After a yes, the weeks since the first dose are required and must pass IsNumber; an
			// invalid value is cleared from the entry.
			if (hadCovidVax && string.IsNullOrEmpty(weeksSinceFirstVax))
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.CovidVaxPleaseEnterWeekSinceFirst, AppStrings.OK);
				errorCount++;
			}
			else if (hadCovidVax && !weeksSinceFirstVax.IsNumber())
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.CovidVax1stWeeksValueInvalid, AppStrings.OK);
				errorCount++;
				EntryWeeksSinceFirstVax.Text = string.Empty;
			}
			else if (hadCovidVax && weeksSinceFirstVax.IsNumber())
			{
				int.TryParse(weeksSinceFirstVax, out weeksSinceFirstVaccination);
			}

			// The second-dose weeks are optional. A number marks a second dose; an invalid value
			// is cleared and counted as an error.
			if (!string.IsNullOrEmpty(weeksSinceSecondVax))
			{
				if (!string.IsNullOrEmpty(weeksSinceSecondVax) && !weeksSinceSecondVax.IsNumber())
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.CovidVax2ndWeeksValueInvalid, AppStrings.OK);
					errorCount++;
					EntryWeeksSinceSecondVax.Text = string.Empty;
				}
				else if (!string.IsNullOrEmpty(weeksSinceSecondVax) && weeksSinceSecondVax.IsNumber())
				{
					had2ndCovidVax = true;
					int.TryParse(weeksSinceSecondVax, out weeksSinceSecondVaccination);
				}
			}

			if (errorCount == 0)
			{
				// A first-dose line appears only after a yes. The second-dose line is always
				// appended, so after a no the message opens with the not-yet text.
				string message = string.Empty;
				if (hadCovidVax)
				{
					if (weeksSinceFirstVaccination == 0)
						message = AppStrings.CovidVax1stLessThanOneWeekAgo;
					else if (weeksSinceFirstVaccination == 1)
						message = AppStrings.CovidVax1stOneWeekAgo;
					else
						message = string.Format(AppStrings.CovidVax1stNWeeksAgo, weeksSinceFirstVaccination);
				}
				if (!had2ndCovidVax)
					message += "\n\n" + AppStrings.CovidVax2ndNotYet;
				else
				{
					if (weeksSinceSecondVaccination == 0)
						message += "\n\n" + AppStrings.CovidVax2ndLessThanOneWeekAgo;
					else if (weeksSinceSecondVaccination == 1)
						message += "\n\n" + AppStrings.CovidVax2ndOneWeekAgo;
					else
						message += "\n\n" + string.Format(AppStrings.CovidVax2ndNWeeksAgo, weeksSinceSecondVaccination);
				}

				bool isConfirmed = await DisplayAlert(AppStrings.CovidVaxConfirmation, message + "\n\n" + AppStrings.CovidVaxIsThisCorrect, AppStrings.Yes, AppStrings.No);

				// Answering No counts as an error, so the step stays open.
				if (!isConfirmed)
					errorCount++;

				if (errorCount == 0)
				{
					_ = hadCovidVax;
					_ = had2ndCovidVax;
					_ = weeksSinceFirstVaccination;
					_ = weeksSinceSecondVaccination;

					VaxHistoryPanel.IsVisible = false;

					AppSettings.IsVaxHistoryCompleted = true;
				}
			}

			await RunProgressiveUserInterface();
		}
		#endregion

		private void IsUserAnEntity_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// Stored in settings; RegisterUser later gives the local profile the
			// organisation-entity permission bit and records the health centre as current.
			AppSettings.IsOrganizationEntity = e.Value;
		}

		private void OnHadCovidVaxCheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (!(sender is RadioButton button))
				return;

			// Any change event counts as having answered, even one whose button has no tag.
			isYesNoTapped = true;

			var tagString = button.GetValue(CustomTag.TagProperty)?.ToString();
			if (string.IsNullOrEmpty(tagString))
				return;

			// A tag beginning with y means yes; any other tag means no.
			hadCovidVax = tagString.StartsWith("y");
		}

		/// <summary>
		/// Uploads the finished profile. It logs diagnostics when logging is on, reads the install
		/// location, asks the server about duplicates, then either restores a matching account or
		/// creates a new member with an id from UniqueIdGenerator. On a successful save it stores
		/// the local profile, and for the device's first person also sets the host member and
		/// downloads the symptom checklist. It then writes a system log entry. Whatever happens, it
		/// ends either on the home-page branch or, when setup is incomplete, on a panel leading to
		/// the home page.
		/// </summary>
		private async Task RegisterUser()
		{
			if (App.IsLogEnabled)
				AppFile.SaveLogText("EnrolUser", $"Start of RegisterUser() method. If this is repeated the method is looping!", "I");

			string clientIpAddress = string.Empty;
			// The ping throws when the server cannot be reached; that counts as no network.
			try { clientIpAddress = Network.Current.GetIPv4Address(); } catch (Exception) { }
			// The address is used only for the log line; registration goes ahead with or without
			// it.
			var networkAvailable = string.IsNullOrEmpty(clientIpAddress) ? "no" : "yes";
			// With logging on, two diagnostics rows are saved before registering, the app-data
			// folder path and a device summary, and both share one CreatedAt and UpdatedAt time.
			if (App.IsLogEnabled)
			{
				var rightNow = DateTime.Now;
				var thsDiagnostic = new ThsDiagnostics
				{
					SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
					MemberId = AppSettings.HostMemberId,
					FullName = $"{App.ActiveProfile.FirstName} {App.ActiveProfile.SecondName} {App.ActiveProfile.LastName}".Trim(),
					AppVersion = App.VersionString,
					DiagnosticsTitle = "AppDataDirectory",
					DiagnosticsMessage = Xamarin.Essentials.FileSystem.AppDataDirectory,
					CreatedAt = rightNow,
					UpdatedAt = rightNow
				};
				await DbThsDiagnostics.Instance.SaveThsDiagnosticsAsync(thsDiagnostic);
				thsDiagnostic = new ThsDiagnostics
				{
					SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
					MemberId = AppSettings.HostMemberId,
					FullName = $"{App.ActiveProfile.FirstName} {App.ActiveProfile.SecondName} {App.ActiveProfile.LastName}".Trim(),
					AppVersion = App.VersionString,
					DiagnosticsTitle = "DeviceInfo",
					DiagnosticsMessage = $"{App.DeviceOsAndVer}; {App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}; {App.VersionString}",
					CreatedAt = rightNow,
					UpdatedAt = rightNow
				};
				await DbThsDiagnostics.Instance.SaveThsDiagnosticsAsync(thsDiagnostic);
			}
			if (App.IsLogEnabled)
				AppFile.SaveLogText("EnrolUser", $"Cloud server = {CONSTANT.RestUrl}; Internet connection available = {networkAvailable}; client IP: {clientIpAddress}", "I");

			ButtonEnrolProceed.IsVisible = false;
			// The busy panel stays up for the whole upload and is hidden again at the end of the
			// method; the proceed button stays hidden.
			BusyIndicatorEnrolPanel.IsVisible = true;

			Title = AppStrings.TitleRegistering;
			await Task.Delay(50);

			// Resets the demo telephone flag for the next enrolment.
			_hasChangedDemoTelNumOnce = false;

			// The staging REST URL, like an attached debugger, sends id requests to the separate
			// test scope below.
			bool isTestWebsite = CONSTANT.RestUrl.Contains("staging-api.example");

			if (App.IsLogEnabled)
				AppFile.SaveLogText("EnrolUser", $"Start of enrolling user {App.BuildProfile.FirstName} {App.BuildProfile.SecondName}.", "I");

			// The indicator stays visible for at least one second, even when registration finishes
			// sooner.
			using (new ActivityIndicatorScope(BusyIndicatorEnrol, true, 1000))
			{
				ProfileToolBarItem.Text = App.BuildProfile.FirstName;
				// One UTC time stamps the enrolment, the member's created and updated times and,
				// for the first person, the install date, so they all agree.
				DateTime timeOfAccountCreation = DateTime.UtcNow;
				await Task.Delay(50);

				double installLatitude = 0;
				double installLongitude = 0;
				double installAltitude = 0;
				double installAccuracy = 0;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", "To check of InstallGeoLocation has value.", "I");
				// The stored location must have the form "lat;lon;alt;accuracy", written with the
				// invariant culture. Latitude and longitude need at least four decimals and may be
				// negative; altitude and accuracy may be missing. Anything else leaves every value
				// at 0. For example, "-12.3456;7.8901;;5" gives latitude -12.3456 and longitude
				// 7.8901.
				if (Regex.IsMatch(AppSettings.InstallGeoLocation, @"^-?\d+\.\d{4,};-?\d+\.\d{4,};(?:-?\d+(?:\.\d+)?)?;(?:\d+(?:\.\d+)?)?$"))
				{
					// The pattern guarantees four parts. Empty altitude or accuracy parts fail
					// TryParse and stay 0.
					string[] coords = AppSettings.InstallGeoLocation.Split(';');
					double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out installLatitude);
					double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out installLongitude);
					double.TryParse(coords[2], NumberStyles.Float, CultureInfo.InvariantCulture, out installAltitude);
					double.TryParse(coords[3], NumberStyles.Float, CultureInfo.InvariantCulture, out installAccuracy);
				}
				else
				{
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", "InstallGeoLocation Regex.IsMatch failed -- means no value.", "W");
				}
				// Only latitude and longitude go into the profile; altitude and accuracy are read
				// but not stored.
				App.BuildProfile.LocationLatitude = installLatitude;
				App.BuildProfile.LocationLongitude = installLongitude;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"InstallGeoLocation info: LocationLatitude = {installLatitude}, LocationLongitude = {installLongitude}.", "I");

				var response = await CustomCommands.Instance.CheckIfDuplicateExists(App.BuildProfile);
				Member member = null;
				bool saveAsNew = true;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"CheckIfDuplicateExists: isSuccess = {response?.IsSuccess}, probability = {response?.ReturnInteger}.", "I");
				// A score of 90 or more from the duplicate check switches to search mode. Any
				// lower score always enrols a new member, even when a similar account exists.
				// No answer (no network) counts as no duplicate; the save below then fails.
				if (response?.ReturnInteger >= 90)
				{
					// Get possible match
					App.BuildProfile.Id = -1; // Simple indication that this is search mode
					// The duplicate check's returned string goes to GetDuplicateMemberAsync in
					// Comments and is cleared again right after the lookup.
					App.BuildProfile.Comments = response.ReturnString;

					member = await DbMembers.Instance.GetDuplicateMemberAsync(App.BuildProfile);

					// A found member takes the language and public-contact choice just made in
					// this enrolment.
					if (member != null)
					{
						member.PreferredLanguage = App.BuildProfile.PreferredLanguage;
						member.IsInPublicContact = App.BuildProfile.IsInPublicContact;
					}

					// An account is restored only when the match has no host member and its id
					// begins with 9. Any other match still enrols a new member.
					if (member != null && member.HostMemberId == 0)
					{
						// Safter to just update the entry
						if (member.MemberId.ToString().StartsWith("9"))
						{
							saveAsNew = false;
							if (App.IsLogEnabled)
								AppFile.SaveLogText("EnrolUser", $"Restoring existing member {member.MemberId}.", "I");

							// Remind user of earlier account
							await DisplayAlert(AppStrings.AppName, "User account with same details was found and that will be restored.", AppStrings.OK);

							// The profile takes over the restored id, and the member object from
							// the lookup is what gets saved.
							App.BuildProfile.MemberId = member.MemberId;
						}
					}
					App.BuildProfile.Comments = string.Empty;
				}
				try
				{
					if (saveAsNew)
					{
						var seqKeyName = (isTestWebsite || System.Diagnostics.Debugger.IsAttached) ? "ths-tst-members" : "ths-members";
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"UniqueIdGenerator call with seqKeyName = {seqKeyName}.", "I");
						// NextId throws when no batch of ids can be claimed. The catch below then
						// shows the registration as failed, and the end of the method returns to
						// the home panel.
						App.BuildProfile.MemberId = UniqueIdGenerator.Instance.NextId(seqKeyName);
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"Enrolling new member with ID {App.BuildProfile.MemberId}; seqKeyName = {seqKeyName}.", "I");
						// Fields not collected on this page are set to empty, false or 0 for a new
						// member; the last symptom report is set to one day after
						// DateTime.MinValue.
						App.BuildProfile.EnrolledDateTime = timeOfAccountCreation.ToString("yy-MM-dd   HH:mm:ss.fff");
						App.BuildProfile.UserName = "";
						App.BuildProfile.Title = "";
						App.BuildProfile.HashedPassword = "";
						App.BuildProfile.Email = "";
						App.BuildProfile.IsEmailVerified = false;
						App.BuildProfile.PostCode = "";
						App.BuildProfile.PermissionFlags = 0;
						App.BuildProfile.IsMemberActive = true;
						App.BuildProfile.AppVersion = App.VersionString;
						App.BuildProfile.DeviceInfo = $"{App.DeviceOsAndVer}; {App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}; {App.VersionString}";
						App.BuildProfile.LastSymptomReportAt = DateTime.MinValue.AddDays(1);
						App.BuildProfile.CreatedAt = timeOfAccountCreation;
						App.BuildProfile.UpdatedAt = timeOfAccountCreation;
						App.BuildProfile.OrganizationId = 0;

						// Id 0 marks a new row; the member carries the current host member id,
						// which is still 0 for the device's first person.
						member = new Member
						{
							Id = 0,
							EnrolledDateTime = App.BuildProfile.EnrolledDateTime,
							MemberId = App.BuildProfile.MemberId,
							HostMemberId = AppSettings.HostMemberId,
							PreferredLanguage = App.BuildProfile.PreferredLanguage,
							FirstName = App.BuildProfile.FirstName,
							SecondName = App.BuildProfile.SecondName,
							LastName = App.BuildProfile.LastName,
							Title = App.BuildProfile.Title,
							Gender = App.BuildProfile.Gender,
							DateOfBirth = App.BuildProfile.DateOfBirth,
							Weight = App.BuildProfile.Weight,
							Height = App.BuildProfile.Height,
							UserName = App.BuildProfile.UserName,
							HashedPassword = App.BuildProfile.HashedPassword,
							Email = App.BuildProfile.Email,
							IsEmailVerified = App.BuildProfile.IsEmailVerified,
							TelNumber = App.BuildProfile.TelNumber,
							HealthCenterId = App.BuildProfile.HealthCenterId,
							OrganizationId = App.BuildProfile.OrganizationId,
							IsInPublicContact = App.BuildProfile.IsInPublicContact,
							HouseNumber = App.BuildProfile.HouseNumber,
							Street = App.BuildProfile.Street,
							CityOrTown = App.BuildProfile.CityOrTown,
							Locality = App.BuildProfile.Locality,
							District = App.BuildProfile.District,
							Zone = App.BuildProfile.Zone,
							Region = App.BuildProfile.Region,
							PostCode = App.BuildProfile.PostCode,
							LocationLatitude = App.BuildProfile.LocationLatitude,
							LocationLongitude = App.BuildProfile.LocationLongitude,
							PermissionFlags = App.BuildProfile.PermissionFlags,
							IsMemberActive = App.BuildProfile.IsMemberActive,
							AppVersion = App.BuildProfile.AppVersion,
							DeviceInfo = App.BuildProfile.DeviceInfo,
							LastSymptomReportAt = App.BuildProfile.LastSymptomReportAt,
							CreatedAt = App.BuildProfile.CreatedAt,
							UpdatedAt = App.BuildProfile.UpdatedAt,
						};
					}

					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"To save member to Cloud database {member.MemberId};  {member.FirstName} {member.SecondName}.", "I");
					// saveAsNew tells SaveMemberAsync whether this is a new member or the restored
					// one.
					var isOk = await DbMembers.Instance.SaveMemberAsync(member, saveAsNew);

					if (isOk)
					{
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"Saving member {member.MemberId} to Cloud database succeeded.", "I");
						RegistrationStatusLabel.Text = AppStrings.RegistrationSuccessful;
						RegistrationStatusLabel.TextColor = Color.Green;

						// The local profile is built from the saved member with three exceptions:
						// the health centre id and name come from the profile being built, the
						// permission flags hold only the organisation-entity bit, and the app
						// version is the running one.
						var addedMember = new AddedMember
						{
							EnrolledDateTime = member.EnrolledDateTime,
							MemberId = member.MemberId,
							HostMemberId = AppSettings.HostMemberId,
							PreferredLanguage = member.PreferredLanguage,
							FirstName = member.FirstName,
							SecondName = member.SecondName,
							LastName = member.LastName,
							Title = member.Title,
							Gender = member.Gender,
							DateOfBirth = member.DateOfBirth,
							Weight = member.Weight,
							Height = member.Height,
							UserName = member.UserName,
							HashedPassword = member.HashedPassword,
							Email = member.Email,
							IsEmailVerified = member.IsEmailVerified,
							TelNumber = member.TelNumber,
							HealthCenterId = App.BuildProfile.HealthCenterId,
							HealthCenterName = App.BuildProfile.HealthCenterName,
							OrganizationId = member.OrganizationId,
							IsInPublicContact = member.IsInPublicContact,
							SymptomRanking = member.SymptomRanking,
							HouseNumber = member.HouseNumber,
							Street = member.Street,
							CityOrTown = member.CityOrTown,
							Locality = member.Locality,
							District = member.District,
							Zone = member.Zone,
							Region = member.Region,
							PostCode = member.PostCode,
							LocationLatitude = member.LocationLatitude,
							LocationLongitude = member.LocationLongitude,
							PermissionFlags = AppSettings.IsOrganizationEntity ? (long)PermissionFlag.IsOrganizationEntity : 0L,
							IsMemberActive = member.IsMemberActive,
							AppVersion = App.VersionString,
							DeviceInfo = member.DeviceInfo,
							LastSymptomReportAt = member.LastSymptomReportAt ?? DateTime.MinValue.AddDays(1),
							CreatedAt = member.CreatedAt,
							UpdatedAt = timeOfAccountCreation,
						};

						App.ActiveProfile = addedMember;

						// An organisation entity makes its chosen health centre the current one.
						if(AppSettings.IsOrganizationEntity)
						{
							AppSettings.CurrentHealthCenterId = App.BuildProfile.HealthCenterId;
						}


						// The local copy of a restored member is deleted once the cloud save has
						// worked, so the row saved next replaces it instead of sitting beside it.
						if (!saveAsNew)
							await DbLocalAddedMembers.Instance.DeleteItemByMemberIdAsync(member.MemberId);
						var rowsUpdated = await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
						RegistrationStatusMoreLabel.Text = string.Format(AppStrings.RegistrationSuccessfulMore, App.BuildProfile.MemberId);
						// A failed local save is reported on screen only while a debugger is
						// attached; registration still counts as complete.
						if (rowsUpdated < 1 && System.Diagnostics.Debugger.IsAttached)
						{
							LocalDbStatusLabel.Text= "There is an issue with a local database!";
						}

						// The device's first person becomes the host member. Their language,
						// number and install time go into settings, and the covid-19 checklist,
						// code 19, is downloaded for every interface language.
						if (AppSettings.HostMemberId == 0)
						{
							AppSettings.HostMemberId = App.BuildProfile.MemberId;
							AppSettings.PreferredLanguage = App.BuildProfile.PreferredLanguage;
							BusyStatusLabel.Text = AppStrings.DownloadingSymptomsCheckList;
							BusyStatusLabel.TextColor = Color.Lime;
							AppSettings.DateTimeAppInstalled = timeOfAccountCreation;

							AppSettings.OwnerTelNumber = App.BuildProfile.TelNumber;
							App.IsFixingFailedInstallation = false;

							AppSettings.SelectedAilmentCode = ClinicalSymptoms.AilmentCode["covid-19"];

							// A failed symptom download only shows a notice; registration still
							// completes.
							if (!await ClinicalSymptoms.GetSymptoms(AppSettings.SelectedAilmentCode))
							{
								SymptomDataDownloadFailStatusLabel.Text = AppStrings.FailedMedicalDownload;
								SymptomDataDownloadFailStatusMoreLabel.Text = AppStrings.FailedMedicalDownloadMore;
							}
							await Task.Delay(500);
						}

						// These flags mark the enrolment as finished; the steps run after this
						// method reach the home-page branch.
						AppSettings.IsProfileSetupCompleted = true;
						App.IsInstallingApp = false;
						App.IsGlobalTimerStarted = false;

						if (AppSettings.HasStartedAddingProfile)
							AppSettings.HasStartedAddingProfile = false;
					}
					else
					{
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"Saving member {member.MemberId} to Cloud database failed!", "I");

						RegistrationStatusLabel.Text = AppStrings.RegistrationUnSuccessful;
						RegistrationStatusLabel.TextColor = Color.Red;
						RegistrationStatusMoreLabel.Text = AppStrings.RegistrationUnSuccessfulMore;
						App.IsAddProfileUnsuccessful = true;
						// The toolbar placeholder replaces the first name set earlier.
						ProfileToolBarItem.Text = "?????";
					}

					//Saving success and proceeding to this page is based on the assumption that saving occurs without problems
					string category = App.BuildProfile.MemberId == AppSettings.HostMemberId ? "Member" : "AddedMember";
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"About to attempting to log action to SystemLog in Cloud database.", "I");
					var logTime = DateTime.Now;
					// The log entry is written after a failed save too, with IsFailedAction set.
					// isOk is then reused for the log result.
					var systemLog = new SystemLog
					{
						LogCreatorId = AppSettings.HostMemberId, // userId or entityId...
						SubjectId = App.BuildProfile.MemberId,
						CreatedAt = logTime,
						UpdatedAt = logTime,
						IsFailedAction = !isOk,
						AilmentCode = AppSettings.SelectedAilmentCode,
						SubjectGroup = App.BuildProfile.OrganizationId, // Or health center ID
						EntryName = $"{category}AccountCreation [{App.BuildProfile.PreferredLanguage}]",
						LogEntry = string.Format(category + " account created with ID {0} [{1}].", App.BuildProfile.MemberId, $"{App.BuildProfile.CityOrTown} {App.BuildProfile.Zone} {App.BuildProfile.Region}"),
					};
					// Writing the log entry can throw; the catch below still leaves a completed
					// registration completed.
					isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(systemLog);
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"SystemLog -- isOK result: {isOk}.", "I");

				}
				catch (Exception ex)
				{
					// Any exception in the save, id or log steps ends up here. Unless setup was
					// already completed, the status labels show failure.
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"SystemLog failed: Exception message = {ex.Message}.", "I");
					// A registration that threw before it was complete is shown as failed.
					if (!AppSettings.IsProfileSetupCompleted)
					{
						RegistrationStatusLabel.Text = AppStrings.RegistrationUnSuccessful;
						RegistrationStatusLabel.TextColor = Color.Red;
						RegistrationStatusMoreLabel.Text = AppStrings.RegistrationUnSuccessfulMore;
					}
				}
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"End of RegisterUser() method. If this is repeated the method is looping!", "I");
			}

			// The busy panel and cancel button are hidden whatever the outcome.
			ButtonEnrolCancel.IsVisible = false;
			BusyIndicatorEnrolPanel.IsVisible = false;
			// A registration that did not complete goes back to HomePage, which handles the
			// failure, rather than registering again with a new ID.
			if (!AppSettings.IsProfileSetupCompleted)
			{
				App.IsAddProfileUnsuccessful = true;
				ToHomePagePanel.IsVisible = true;
				return;
			}
			// A completed registration runs the steps once more, which reaches the final home-page
			// branch.
			await RunProgressiveUserInterface();
		}
    }
}
