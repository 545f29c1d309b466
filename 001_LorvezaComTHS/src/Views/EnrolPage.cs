namespace Lorveza.Com.THS.Views
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Plugin.LatestVersion;
    using Xamarin.Forms;
    using Lorveza.Com.THS.Data;
    using Lorveza.Com.THS.Interface;
    using Lorveza.Com.THS.Custom;
    using Lorveza.Com.THS.Settings;
    using Lorveza.Com.THS.Strings;
    using Lorveza.Com.THS.Utilities;
    using Xamarin.Essentials;
    using Calendar = Lorveza.Com.THS.Utilities.Calendar;

    public partial class EnrolPage : ContentPage
    {
        private void SetEnrolButton(string panelName, bool showCancelButton = false)
        {
            this.ButtonEnrolProceed.IsVisible = true;
            // Cancel is always offered when adding a further person, since a host member already
            // exists.
            this.ButtonEnrolCancel.IsVisible = showCancelButton || AppSettings.HostMemberId > 0;

            // The tag on the proceed button names the current step, and the click handler switches
            // on it, so these names must match the cases there.
            this.ButtonEnrolProceed.SetValue(CustomTag.TagProperty, panelName);
            this.ButtonEnrolProceed.Text = AppStrings.Proceed;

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

            // Both buttons are hidden while a step is being handled so a second tap cannot start
            // the same step twice; each path shows them again through the progressive screen or
            // SetEnrolButton.
            this.ButtonEnrolCancel.IsVisible = false;
            this.ButtonEnrolProceed.IsVisible = false;

            string tagStr = button.GetValue(CustomTag.TagProperty)?.ToString();
            switch (tagStr)
            {
                case "LanguagePanel":
                    AppSettings.IsLanguageSelected = true;
                    // Changing language restarts navigation so the whole interface reloads in the
                    // new language; the flag tells the restarted shell to come back to this page.
                    if (App.BuildProfile.PreferredLanguage != this._langBefore)
                    {
                        App.UserInterfaceLanguage = App.BuildProfile.PreferredLanguage;
                        App.IsToNavigateToAddProfilePage = "LanguageChangeOnAddProfile";
                        App.Instance.RestartHomeNavigation(isFeedBackPage: true, false);
                    }
                    else
                    {
                        await this.RunProgressiveUserInterface();
                    }
                    break;
                case "ConsentPilot":
                    AppSettings.IsPilotTermsAgreed = true;
                    await this.RunProgressiveUserInterface();
                    break;
                case "ConsentPanel":
                    AppSettings.IsConsentTermsAgreed = true;
                    // Agreeing to the terms is recorded before the privacy confirmation; declining
                    // it only shows the buttons again on the same panel.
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
                        _ = AppShell.HidePromptAsync();
                    }
                    this.isTipShown = false;

                    if (await this.SaveNameDetails())
                    {
                        await this.RunProgressiveUserInterface();
                    }
                    else
                    {
                        this.SetEnrolButton("NameDetailsPanel", showCancelButton: true);
                    }
                    break;
                case "VitalStatPanel":
                    await this.SaveVitalStats();
                    break;
                case "AddressDetailsPanel":
                    if (this.isTipShown)
                    {
                        _ = AppShell.HidePromptAsync();
                    }
                    this.isTipShown = false;

                    await this.SaveContactDetails();
                    break;
                case "VaxHistoryPanel":
                    await this.SaveVaxHistory();
                    break;
                case "HealthCenterPanel":
                    // A missing health centre shows the error label, but the screen still moves
                    // on, leaving the progressive screen to decide.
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
            // The "StopInstall" tag closes the app; any other tag only abandons adding the current
            // person.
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
            // The health centre id is read from the first "[digits]" in the picker item text;
            // items without one are ignored and leave the previous selection in place.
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
            App.BuildProfile.IsInPublicContact = e.Value;
        }

        private async Task<bool> SaveNameDetails()
        {
            string firstName = this.FirstName.Text?.Trim();
            string secondName = this.SecondName.Text?.Trim();
            // With English as the preferred language the last name is not asked for and is stored
            // as empty.
            string lastName = this.isEnglishPreferredLanguage ? string.Empty : this.LastName.Text?.Trim();
            if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(secondName) || (string.IsNullOrEmpty(lastName) && !this.isEnglishPreferredLanguage))
            {
                this.ErrorLabelFirstName.IsVisible = string.IsNullOrEmpty(firstName);
                this.ErrorLabelSecondName.IsVisible = string.IsNullOrEmpty(secondName);
                this.ErrorLabelLastName.IsVisible = !this.isEnglishPreferredLanguage && string.IsNullOrEmpty(lastName);
                this.NameAddressEntryIsIncomplete.IsVisible = true;
                return false;
            }

            firstName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(firstName.ToLower());
            secondName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(secondName.ToLower());
            if (!this.isEnglishPreferredLanguage)
            {
                lastName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(lastName.ToLower());
            }

            // Each name must be 2 to 30 letters, either Latin or from the Unicode range ሀ to ᎏ;
            // spaces, hyphens and apostrophes are rejected, so a two-part name fails.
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

            this.FirstName.Text = firstName;
            this.SecondName.Text = secondName;
            this.LastName.Text = lastName;
            // Returning true after a cancelled confirmation still moves to the next step, but
            // IsNameCompleted stays unset, so the name step is not recorded as done.
            if (await this.DisplayAlert($"{firstName} {secondName} {lastName}", string.Format(AppStrings.ConfirmFullName, $"{firstName} {secondName} {lastName}") + AppStrings.ConfirmFullNameTrail, AppStrings.OK, AppStrings.Cancel))
            {
                this.ProfileToolBarItem.Text = App.BuildProfile.FirstName;
                App.BuildProfile.FirstName = firstName;
                App.BuildProfile.SecondName = secondName;
                App.BuildProfile.LastName = lastName;
                this.ProfileToolBarItem.Text = App.BuildProfile.FirstName;
                AppSettings.IsNameCompleted = true;
            }

            return true;
        }

        private async Task SaveVitalStats()
        {
            // Date of birth, weight and height are cleared first so that each is stored only when
            // it passes its own check below; a rejected value never leaves an older one behind.
            App.BuildProfile.DateOfBirth = string.Empty;
            App.BuildProfile.Weight = 0.0;
            App.BuildProfile.Height = 0.0;
            string dDay = this.DoBDay.Text?.Trim();
            string dMonth = this.DoBMonth.Text?.Trim();
            string dYear = this.DoBYear.Text?.Trim();
            bool areAllDoBMonthDayYearSet = !string.IsNullOrEmpty(dDay)
                    && !string.IsNullOrEmpty(dMonth)
                    && !string.IsNullOrEmpty(dYear);
            string dateOfBirth = dDay + "/" + dMonth + "/" + dYear;
            string weight = this.Weight.Text?.Trim();
            string height = this.Height.Text?.Trim();

            this.ErrorLabelCalSelect.IsVisible = !AppSettings.IsCalendarTypeSelected;
            this.ErrorLabelGender.IsVisible = !AppSettings.IsGenderSelected;
            int moreErrorCount = 0;
            // In demo mode weight and height may be left empty, while date of birth and calendar
            // type are always required.
            if (!areAllDoBMonthDayYearSet || !AppSettings.IsCalendarTypeSelected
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
            DateTime dateObj = DateTime.Now;

            // weight and height
            if (!string.IsNullOrEmpty(weight) && !double.TryParse(weight, out weightKg))
            {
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
            // Only d/m/yyyy shapes with a year from 1900 to 2099 reach the calendar check; one- or
            // two-digit day and month are both accepted, so "2/1/2010" and "02/01/2010" pass.
            if (!string.IsNullOrEmpty(dateOfBirth) && !Regex.IsMatch(dateOfBirth, @"^\d{1,2}/\d{1,2}/(19|20)\d{2}$"))
            {
                this.ErrorLabelDoBTip.IsVisible = true;
                moreErrorCount++;
            }

            // 02 01 2010 or 2 1 2010
            else if (!string.IsNullOrEmpty(dateOfBirth) && Regex.IsMatch(dateOfBirth, @"^\d{1,2}/\d{1,2}/(19|20)\d{2}$"))
            {
                // The date is checked in the calendar the person chose; dateString is what gets
                // parsed below with en-GB rules, so it is read day first.
                var (dateParsed, dateString, message) = Calendar.IsValidDate(dateOfBirth, AppSettings.IsDateJulianCalendar);
                if (!dateParsed)
                {
                    moreErrorCount++;
                    var todayInCalType = AppSettings.IsDateJulianCalendar ? Calendar.ToJulian(DateTime.Now) : DateTime.Now.ToString("d/M/yyyy");
                    // A null message with a failed parse is reported as a year without a sixth
                    // last day, using the year part of the entry; any other failure shows today's
                    // date in the chosen calendar as a guide.
                    if (message is null)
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
                        if (DateTime.Now < dateObj)
                        {
                            moreErrorCount++;
                            await this.DisplayAlert(AppStrings.DoBInvalid, AppStrings.DoBInvalidMore, AppStrings.OK);
                        }
                        else
                        {
                            // Age is a difference of calendar years only, so someone born late in
                            // December counts a year older from the first of January; it is used
                            // for the 122 limit and for the year wording in the confirmation.
                            age = DateTime.Today.Year - dateObj.Year;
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
                if (weightKg < 1.0 || weightKg > 635.0)
                {
                    moreErrorCount++;
                    await this.DisplayAlert(AppStrings.WeightEntryInvalid, AppStrings.WeightEntryInvalidMore, AppStrings.OK);
                }
            }

            if (!string.IsNullOrEmpty(weight) && weight != "0" && weightKg >= 1.0 && weightKg <= 635.0)
            {
                App.BuildProfile.Weight = weightKg;
            }

            // height 
            if (!string.IsNullOrEmpty(height) && height != "0")
            {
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

            // Any error sends the person back through the progressive screen without confirmation,
            // so the step stays incomplete.
            if (moreErrorCount > 0)
            {
                await this.RunProgressiveUserInterface();
            }
            else
            {
                string genderStr = App.BuildProfile.Gender == 0 ? AppStrings.GenderFemale : AppStrings.GenderMale;
                string weightStr = weightKg == 0 ? AppStrings.SkippedForNow : $"{weightKg}";
                string heightStr = heightCm == 0 ? AppStrings.SkippedForNow : $"{heightCm}";
                string ageStr = $"{age}";
                // With no errors the date has parsed, so dateObj holds the birth date; ages use
                // whole days, and 30-day months make the month count approximate, for example 400
                // days gives 57 weeks and 13 months.
                int ageInDays = (int)(DateTime.Today - dateObj).TotalDays;
                int ageInWeeks = ageInDays / 7;
                int ageInMonths = ageInDays / 30;
                // Under 21 days the age shows in days, under 8 weeks in weeks, under 12 months in
                // months; from 12 to 35 months years are shown with leftover months, then whole
                // years only.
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

                string longBirthDate = Calendar.GetLongDate(dateOfBirth, AppSettings.IsDateJulianCalendar);
                // The step is marked complete only when the person confirms; cancelling still
                // moves on, and the progressive screen decides what to show next.
                if (await (this.DisplayAlert(AppStrings.ConfirmVitalStatsTitle, string.Format(AppStrings.ConfirmVitalStats, dateOfBirth, longBirthDate, ageStr, genderStr, weightStr, heightStr), AppStrings.OK, AppStrings.Cancel)))
                {
                    AppSettings.IsVitalStatCompleted = true;
                }

                await Task.Delay(250);
                await this.RunProgressiveUserInterface();
            }
        }

        private async Task SaveContactDetails()
        {
            // Null entries are made empty first so that the Trim and title-case calls below cannot
            // fail on null.
            this.ContactHouseNo.Text ??= string.Empty;
            this.ContactLocality.Text ??= string.Empty;
            this.ContactCityOrTown.Text ??= string.Empty;
            this.ContactDistrict.Text ??= string.Empty;
            this.ContactZone.Text ??= string.Empty;
            this.TelephoneNumber.Text ??= string.Empty;
            App.BuildProfile.HouseNumber = this.ContactHouseNo.Text.Trim();
            App.BuildProfile.Locality = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactLocality.Text.Trim());
            App.BuildProfile.CityOrTown = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactCityOrTown.Text.Trim());
            App.BuildProfile.District = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactDistrict.Text.Trim());
            App.BuildProfile.Zone = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this.ContactZone.Text.Trim());
            App.BuildProfile.Region = this.ContactRegion.SelectedItem?.ToString();
            App.BuildProfile.TelNumber = this.TelephoneNumber.Text.Trim();
            // Only the first, host enrolment sets the owner's phone number; later people added
            // under a host keep theirs on their own profile.
            if (AppSettings.HostMemberId == 0)
            {
                AppSettings.OwnerTelNumber = App.BuildProfile.TelNumber;
            }

            int someErrors = 0;
            // A house number is needed only when a city or town is given; at least one of locality
            // and town is needed, along with district, zone, region and phone.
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
                if (await (this.DisplayAlert(AppStrings.ConfirmVitalStatsTitle, addressToDisplay, AppStrings.OK, AppStrings.Cancel)))
                {
                    AppSettings.IsContactDetailsCompleted = true;
                    this.ButtonEnrolCancel.IsVisible = false;
                    // The device time zone is stored only once, so a later re-run of enrolment
                    // keeps the first value.
                    if (string.IsNullOrEmpty(AppSettings.TimeZoneName))
                    {
                        AppSettings.TimeZoneName = TimeZoneInfo.Local.StandardName;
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
    }
}
