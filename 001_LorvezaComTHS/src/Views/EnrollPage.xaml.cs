using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lorveza.Com.THS.CacheManager;
using Lorveza.Com.THS.Controls.Dialogs;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Exceptions;
using Lorveza.Com.THS.Exceptions.AppLog;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Helpers;
using Lorveza.Com.THS.Logger;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Services;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Plugin.LatestVersion;
using Azure.Storage.Blobs;
using Xamarin.Essentials;
using Xamarin.Forms;
using static System.Console;
using Task = System.Threading.Tasks.Task;
using Lorveza.Com.THS.Enums;

namespace Lorveza.Com.THS.Views
{
    public partial class EnrolPage : ContentPage
    {
        /// <summary>
        /// Shows exactly one enrolment step per call, chosen by the first AppSettings flag still
        /// false, in the order language, pilot consent, usage consent, name, vital stats, contact
        /// details, health centre, registration. Each step's handler is expected to set its flag
        /// and call this again, so the flag order fixes the screen order.
        /// </summary>
        private async Task RunProgressiveUserInterface()
        {
            // Every panel is hidden first so that only the panel picked by the branch below ends
            // up visible; leaving one out would stack two steps on screen.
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
            LogoPanel.IsVisible = !AppSettings.IsConsentTermsAgreed;
            ButtonEnrolCancel.Text = AppStrings.Cancel;

            // Later steps read and write App.BuildProfile without null checks, so it must exist
            // before any branch runs.
            if (App.BuildProfile == null)
            {
                App.BuildProfile = new AddedMember();
            }

            if (!string.IsNullOrEmpty(App.IsToNavigateToAddProfilePage))
            {
                App.IsToNavigateToAddProfilePage = string.Empty;
            }

            if (!AppSettings.IsLanguageSelected)
            {
                // Anything other than "om" or "am", including null, falls back to English so that
                // one language button is always checked.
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

                // A HostMemberId of 0 marks the owner's own enrolment. For the owner the Cancel
                // button is re-tagged "StopInstall", so declining the pilot terms takes the stop
                // path rather than a plain cancel.
                if (AppSettings.HostMemberId == 0) // Stop app & alert user
                {
                    ConsentPanelPilot.BackgroundColor = Color.Red;
                    ButtonEnrolCancel.SetValue(CustomTag.TagProperty, "StopInstall");
                    ButtonEnrolCancel.Text = AppStrings.NoStop;
                    // The owner's panel gets 60% of the screen height, against 40% otherwise. On
                    // an 800-unit screen that is 480 against 320.
                    ConsentPanelPilot.HeightRequest = App.ScreenHeight * 0.6;
                }
                else
                    ConsentPanelPilot.HeightRequest = App.ScreenHeight * 0.4;
            }

            else if (!AppSettings.IsConsentTermsAgreed)
            {
                Title = AppStrings.PageTitleAppTerms;
                SetEnrolButton("ConsentPanel");

                if (AppSettings.HostMemberId == 0) // Owner - Show AppTerms
                {
                    ConsentPanelUsage.BackgroundColor = (Color)Application.Current.Resources["FaintBlue"];
                    AppUsageConsentLabel.IsVisible = true;
                }
            }

            else if (!AppSettings.IsNameCompleted)
            {
                // Saved names are copied in only until the user types, since _isNameEntryChanged
                // is set by NameEntry_TextChanged. Without that check a redraw would overwrite
                // what was typed. Demo mode skips this copy because its handlers fill in sample
                // names.
                if (!_isNameEntryChanged && !string.IsNullOrEmpty(App.BuildProfile.FirstName) && !_isDemoMode)
                {
                    FirstName.Text = App.BuildProfile.FirstName;
                    SecondName.Text = App.BuildProfile.SecondName;
                    LastName.Text = App.BuildProfile.LastName;
                }

                if (Device.RuntimePlatform == "UWP")
                {
                    NonReportingCheckBoxPanel.IsVisible = true;
                }

                Title = AppStrings.PageTitleFullName;
                SetEnrolButton("NameDetailsPanel");

                if (AppSettings.HostMemberId == 0)
                {
                    // The initial tip is shown only on the owner's enrolment.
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
                    // The inner height is set through the main-thread queue, which lets this
                    // assignment run after the current layout pass.
                    VitalStatPanelInner.HeightRequest = App.ScreenHeight - 200;
                    await Task.Delay(100);
                });

                SetEnrolButton("VitalStatPanel");

                if (!string.IsNullOrEmpty(App.BuildProfile.DateOfBirth))
                {
                    // The stored date must hold at least three "/"-separated parts in
                    // day/month/year order, e.g. "15/4/1974"; fewer parts throw
                    // IndexOutOfRangeException.
                    string[] dateParts = App.BuildProfile.DateOfBirth.Splits("/");
                    DoBDay.Text = dateParts[0];
                    DoBMonth.Text = dateParts[1];
                    DoBYear.Text = dateParts[2];
                }

                // Zero or less counts as "not entered", so a missing weight or height leaves the
                // box empty rather than showing "0".
                if (App.BuildProfile.Weight > 0.0)
                {
                    Weight.Text = $"{App.BuildProfile.Weight}";
                }

                if (App.BuildProfile.Height > 0.0)
                {
                    Height.Text = $"{App.BuildProfile.Height}";
                }

                if (AppSettings.IsCalendarTypeSelected)
                {
                    // Checking a radio button raises OnCalendarRadioButtonChanged, which writes
                    // IsDateJulianCalendar and IsCalendarTypeSelected again from the button's tag.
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
                    // The gender byte is 0 for female and 1 for male, the same encoding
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
                // In demo mode the address fields start empty so that the text-changed handlers
                // can put sample values in.
                ContactHouseNo.Text = _isDemoMode ? string.Empty : App.BuildProfile.HouseNumber;
                ContactLocality.Text = _isDemoMode ? string.Empty : App.BuildProfile.Locality;
                ContactCityOrTown.Text = _isDemoMode ? string.Empty : App.BuildProfile.CityOrTown;
                ContactDistrict.Text = _isDemoMode ? string.Empty : App.BuildProfile.District;
                ContactZone.Text = _isDemoMode ? string.Empty : App.BuildProfile.Zone;
                ContactRegion.SelectedIndex = 5;
                // The owner's number comes from settings. An added member's number comes from the
                // profile being built.
                TelephoneNumber.Text = AppSettings.HostMemberId == 0 ? AppSettings.OwnerTelNumber : App.BuildProfile.TelNumber;

                Title = AppStrings.PageTitleContactDetails;
                SetEnrolButton("AddressDetailsPanel");
                await Task.Delay(500);
                // The telephone tip is shown only when adding a member, not on the owner's
                // enrolment.
                if (AppSettings.HostMemberId > 0)
                {
                    isTipShown = await TipMessage.ShowTip("AddTelNum", App.BuildProfile.PreferredLanguage);
                }
            }

            else if (App.BuildProfile.HealthCenterId == 0)
            {
                // The list of health centres is downloaded only once per page instance; after a
                // success, later calls reuse the cached list.
                if (healthCentres == null || healthCentres.Count == 0)
                {
                    try
                    {
                        // The scope runs the busy indicator for the length of the download and
                        // stops it when the block ends, even when the call throws.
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

                if (healthCentres != null && healthCentres.Count > 0)
                {
                    HealthCenter.ItemsSource = healthCentres;
                    HealthCenter.SelectedIndex = 0;
                    Title = AppStrings.PageTitleHealthCenter;
                    HealthCenterSelectionPanel.IsVisible = true;
                }

                // The button is set even when no centres were loaded, so the user can still press
                // Proceed and retry.
                SetEnrolButton("HealthCenterPanel");
                await Task.Delay(100);
            }


            else if (!AppSettings.IsProfileSetupCompleted) // Upload all information gathered
            {
                // All steps are complete, but the profile has not been uploaded yet.
                await RegisterUser();
            }

            else // Registered User - To HomePage
            {
                // The setup flag is set here as well, so this branch also marks the profile as
                // finished.
                AppSettings.IsProfileSetupCompleted = true;
                Title = AppStrings.ToHomePageTitle;
                ToHomePagePanel.IsVisible = true;
                AppSettings.HasStartedAddingProfile = false;
                ButtonEnrolCancel.IsVisible = false;
                ButtonEnrolProceed.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns false only while a profile is being added and the privacy box has not been
        /// ticked, and shows the error label in that case.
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
        /// Error labels are only ever cleared while typing, never raised. They are hidden again
        /// once their field is no longer empty. Only the controller that showed a label decides
        /// when it first appears.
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
                        // In demo mode, each keystroke replaces the text with the sample name for
                        // the current profile index. _profileCount must lie inside
                        // _demoProfileFirstNames.
                        FirstName.Text = _demoProfileFirstNames[_profileCount];
                    }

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

            if (NameAddressEntryIsIncomplete.IsVisible)
            {
                NameAddressEntryIsIncomplete.IsVisible = string.IsNullOrEmpty(FirstName.Text) || string.IsNullOrEmpty(SecondName.Text) || string.IsNullOrEmpty(LastName.Text);
            }
        }

        /// <summary>
        /// The same pattern as the name handler: a visible error label is hidden once its field has
        /// a value.
        /// </summary>
        private void VitalStatEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not CustomEntry entry)
            {
                return;
            }

            string? stringWeight;
            string? stringHeight;
            bool isValidDOB = false;

            switch (entry.Tag)
            {
                case "DateOfBirth":
                    if (_isDemoMode)
                    {
                        // Demo dates are derived from the profile index. Index 0 gives 15/4/1974,
                        // and index 1 gives 18/6/1985.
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
                        // This sets the label's visibility to the validity result itself, which is
                        // the opposite of what the tip label below receives.
                        ErrorLabelDateOfBirth.IsVisible = isValidDOB;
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
                // isValidDOB is true only when this call came from a date field. Any other field
                // leaves the incomplete-entry banner visible.
                VitalStatEntryIsIncomplete.IsVisible = !isValidDOB || string.IsNullOrEmpty(Weight.Text) || string.IsNullOrEmpty(Height.Text) || !AppSettings.IsCalendarTypeSelected;
            }
        }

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

            // Any tag that starts with "eth" selects the Julian calendar; every other tag selects
            // the Western calendar.
            AppSettings.IsDateJulianCalendar = radioButtonTag.StartsWith("eth");
            AppSettings.IsCalendarTypeSelected = true;
            ErrorLabelCalSelect.IsVisible = false;
        }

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

            // Tags that start with "f" map to 0 (female); every other tag maps to 1 (male).
            App.BuildProfile.Gender = radioButtonTag.StartsWith("f") ? (byte)0 : (byte)1;
            AppSettings.IsGenderSelected = true;
            ErrorLabelGender.IsVisible = false;
        }

        private void CalendarCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ShowCalendarSelectionInfo(e.Value);
        }

        /// <summary>
        /// Any change, including unticking, counts as a calendar choice.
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

            // Only the field that raised the event is read below. The other locals stay empty, so
            // the cross-field checks see the other fields as blank.
            string? stringHouseNo = string.Empty;
            string? stringLocality = string.Empty;
            string? stringTown = string.Empty;
            string? stringDistrict = string.Empty;
            string? stringZone = string.Empty;
            string? stringRegion = string.Empty;
            string? stringTelNumber = string.Empty;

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
                        ErrorLabelTown.IsVisible = string.IsNullOrEmpty(stringHouseNo) && !string.IsNullOrEmpty(stringTown);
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
                    // Outside the owner's enrolment, the demo number is filled in only once. If
                    // the user clears it after that, it stays empty.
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

                        if (re_full.Success)
                        {
                            // The reformatted text no longer matches either pattern, because of
                            // the spaces and "+", so setting Text re-enters this handler only
                            // once.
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
                // stringRegion is never assigned, so this condition is always true and the banner
                // is never hidden from here.
                ContactEntryIsIncomplete.IsVisible = (string.IsNullOrEmpty(stringHouseNo) && !string.IsNullOrEmpty(stringTown)) ||
                    (string.IsNullOrEmpty(stringLocality) && string.IsNullOrEmpty(stringTown))
                    || string.IsNullOrEmpty(stringDistrict) || string.IsNullOrEmpty(stringZone) || string.IsNullOrEmpty(stringRegion) || string.IsNullOrEmpty(stringTelNumber);
            }
        }

        private async void Button5ToHomePage_Clicked(object sender, EventArgs e)
        {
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

            AppSettings.HasConsentedToDataPrivacy = cb.IsChecked;
            DataPrivacyConfirmErrorLabel.IsVisible = false;
        }

        private void OnLangUiRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is not RadioButton rb)
            {
                return;
            }

            if (!e.Value)
            {
                return;
            }

            string? radioButtonTag = rb.GetValue(CustomTag.TagProperty)?.ToString();

            if (string.IsNullOrEmpty(radioButtonTag))
            {
                return;
            }

            // The first two characters of the tag are taken as the language code, so every
            // language tag must be at least two characters long.
            App.BuildProfile.PreferredLanguage = radioButtonTag.Substring(0, 2);
        }

        private void ContactRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = (sender as Picker).SelectedIndex;

            // SelectedIndex is -1 when nothing is selected, for example when the items are reset,
            // and that must not overwrite the saved region.
            if (selectedIndex == -1) { return; }

            AppSettings.RegionIndex = selectedIndex;
        }
    }
}
