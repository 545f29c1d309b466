/*
 * Shows and edits the active profile's settings: names, title, email, interface language, update
 * checks, the Windows license state, and a code entry. That code entry either grants permissions
 * to another member (for a clinical admin) or applies an activation code to the user's own record.
 * The constructor fills the fields from App.ActiveProfile. OnAppearing then refreshes that profile
 * from the member record through UpdateCachedMemberInfo and decides clinical-admin mode, which
 * later handlers read from AppSettings.IsClinicalAdmin. Name and title edits are saved to the
 * member record through DbMembers and then to the local copy through DbLocalAddedMembers, while
 * email and language changes are saved only to the local copy.
 */
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Constants;

using Lorveza.Com.THS.Extensions;
using System.Text;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.ViewModels;
using System.Diagnostics;
using Xamarin.Essentials;
using BCrypt.Net;

namespace Lorveza.Com.THS.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		/// <summary>
		/// Profile language captured in OnAppearing; the radio-button handler treats only a
		/// different selection as a change, and a cancelled change re-checks this language.
		/// </summary>
		private string langBefore;
		/// <summary>
		/// Tap counter for EasterEggLabel_Tapped; Entry_TextChanged resets it to 0 and every tap
		/// that does not return early increments it.
		/// </summary>
		private int _secCount;

		/// <summary>
		/// Set in OnAppearing from AppSettings.PreferredLanguage; when true the last-name field and
		/// its label are hidden.
		/// </summary>
		bool isEnglishPreferredLanguage;
		/// <summary>
		/// When false, a language change goes ahead without a confirmation dialog.
		/// </summary>
		bool promptOnLanguageChange;
		/// <summary>
		/// Recorded once from the email shown at construction; OnAppearing reads it again to hide
		/// the email button for a verified address.
		/// </summary>
		bool emailExists;

		public SettingsPage()
		{
			InitializeComponent();
			// The page subscribes to the shell's settings-navigation event; the handler below has
			// an empty body.
			AppShell.Instance.OnSettingsPageNavigatingEventHandler += OnSettingsPageNavigating;


			var mobileNumber = DependencyService.Get<ITelephoneInfo>()?.GetNumber();
			// Without a recognised country code, the number is shown as "+" followed by the raw
			// digits, or as an empty string when the platform gives none.
			var telNumberStr = !string.IsNullOrEmpty(mobileNumber) ? "+" + mobileNumber : string.Empty;
			if (!string.IsNullOrEmpty(mobileNumber) && mobileNumber.StartsWith("251"))
			{
				// Splits a number that starts with 251 into groups of 3, 2, 3 and 4 digits; for
				// example "251912345678" is shown as "+251 91 234 5678". If the pattern fails, the
				// plain "+digits" form is kept.
				var m = Regex.Match(mobileNumber, @"(251)(\d{2})(\d{3})(\d{4})$");
				if (m.Success)
				{
					telNumberStr = "+" + m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value + " " + m.Groups[4].Value;
				}
			}
			TelNumber.Text = telNumberStr;

			FirstName.Text = App.ActiveProfile.FirstName;
			SecondName.Text = App.ActiveProfile.SecondName;
			LastName.Text = App.ActiveProfile.LastName;
			// A member id of 0 or below is shown as an empty field rather than "0".
			RegNumber.Text = App.ActiveProfile.MemberId > 0 ? App.ActiveProfile.MemberId.ToString() : string.Empty;
			HealthCenterName.Text = App.ActiveProfile.HealthCenterName;
			TitleEntry.Text = App.ActiveProfile.Title;
			EmailEntry.Text = App.ActiveProfile.Email;

			// House number and locality each carry their own trailing newline only when present,
			// so missing parts do not leave empty lines in the address.
			string ha = !string.IsNullOrEmpty(App.ActiveProfile.HouseNumber) ? string.Format(AppStrings.SettingFormattedAddressHouseNo, App.ActiveProfile.HouseNumber) + "\n" : string.Empty;
			string ln = !string.IsNullOrEmpty(App.ActiveProfile.Locality) ? string.Format(AppStrings.SettingFormattedAddressLocality, App.ActiveProfile.Locality) + "\n" : string.Empty;
			string ct = !string.IsNullOrEmpty(App.ActiveProfile.CityOrTown) ? App.ActiveProfile.CityOrTown : string.Empty;

			string formattedAddress = string.Format(AppStrings.SettingFormattedAddress, ha, ln, ct, App.ActiveProfile.District, App.ActiveProfile.Zone, App.ActiveProfile.Region);
			// Carriage returns become newlines and doubled newlines are collapsed. Each Replace
			// pass is non-overlapping, so "\r\n" becomes "\n\n" and then "\n". With the second
			// pass below, runs of up to four newlines end as one.
			formattedAddress = formattedAddress.Replace("\r", "\n").Replace("\n\n", "\n");

			Address.Text = formattedAddress.Replace("\n\n", "\n"); ;

			// The license panel and its separator line are shown only on UWP, matching the license
			// check OnAppearing runs there.
			UWPLicensePanel.IsVisible = Device.RuntimePlatform == "UWP";
			UWPLicenseLine.IsVisible = Device.RuntimePlatform == "UWP";

			emailExists = !String.IsNullOrEmpty(EmailEntry.Text);

			// A title that is already stored cannot be edited here; SaveMemberTitle makes the
			// field read-only after its first successful save.
			TitleEntry.IsReadOnly = !string.IsNullOrWhiteSpace(App.ActiveProfile.Title);
			// The email field stays editable until an address exists and is verified.
			EmailEntry.IsReadOnly = emailExists && App.ActiveProfile.IsEmailVerified;

			// An address that is stored but unverified gets a Verify label on the button. With no
			// address, or a verified one, the button is hidden until EmailEntry_TextChanged shows
			// it.
			if (emailExists && !App.ActiveProfile.IsEmailVerified)
			{
				EmailSaveButtonLabel();
			}
			else
			{
				EmailSaveButton.IsVisible = false;
			}

			// Clinical-admin mode is off until OnAppearing confirms the permission flag on the
			// member record.
			AppSettings.IsClinicalAdmin = false;
		}

		private void OnSettingsPageNavigating(object sender, string e)
		{
		}

		protected override async void OnAppearing()
		{

			base.OnAppearing();
			// Taken before any await so the language-change handler compares against the language
			// the page opened with.
			langBefore = App.ActiveProfile.PreferredLanguage;
			// The busy indicator stays on through the database reads and is cleared on both exits
			// of this method.
			ViewModel.IsBusy = true;

			if (string.IsNullOrEmpty(App.ActiveProfile.HealthCenterName))
			{
				// A missing health-center name is filled from the health-center table. FullName
				// holds three names separated by "|", ordered for "om", "am" and any other
				// language.
				var hc = await DbHealthCenters.Instance.GetHealthCenterByCenterIdAsync(App.ActiveProfile.HealthCenterId);
				if (hc != null && hc.FullName != null && hc.FullName.Contains("|"))
				{
					var fullNameItems = hc.FullName.Split('|');
					// If the name does not have exactly three parts, the profile is still saved
					// and the label set, but the stored name stays as it was.
					if (fullNameItems.Length == 3)
					{
						App.ActiveProfile.HealthCenterName = langBefore switch
						{
							"om" => fullNameItems[0],
							"am" => fullNameItems[1],
							_ => fullNameItems[2],
						};
					}
					await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
					HealthCenterName.Text = App.ActiveProfile.HealthCenterName;
				}
			}

			var m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
			// The local profile is brought in line with the member record before the permission
			// flags are read.
			await UpdateCachedMemberInfo(m);


			if (m != null)
			{
				// Bit test on the permission mask: admin mode is on only when every bit of
				// IsClinicalAdmin is set in PermissionFlags.
				AppSettings.IsClinicalAdmin = (m.PermissionFlags & (long)PermissionFlag.IsClinicalAdmin) == (long)PermissionFlag.IsClinicalAdmin;
				if (AppSettings.IsClinicalAdmin)
				{
					// In admin mode the code entry takes a member's User ID in plain text instead
					// of a hidden activation code, and the button reads as a grant action.
					VeriCodeSaveButton.Text = AppStrings.GrantPermission;
					ValidationCode.IsPassword = false;
					ValidationCode.Placeholder = "used for Clinical Admin tasks";
				}
			}

			// The same expression is recomputed in HideClinicalAdminReminder_Tapped after the
			// reminder is hidden.
			ViewModel.IsClinicalAdminInfoPanelVisible = AppSettings.IsClinicalAdmin && !AppSettings.IsClinicalAdminReminderHidden;

			if (Device.RuntimePlatform != "UWP")
			{
				ValidationCodePanel.Orientation = StackOrientation.Vertical;
			}
			// Checking the button raises OnLangUiRadioButtonChanged, but because the tag matches
			// langBefore no change or prompt follows.
			SetLanguageRadioButton(langBefore);

			// With no host member set up, the page stops here, before the header profile item, the
			// update toggle, the license check and the last-name visibility are set.
			if (AppSettings.HostMemberId == 0)
			{
				ViewModel.IsBusy = false;
				return;
			}

			Profile.ShowInHeader(ProfileToolBarItem, false);

			CheckUpdateToggleSwitch.IsToggled = AppSettings.IsCheckUpdateEnabled;

			if (Device.RuntimePlatform == "UWP")
			{
				// Runs silently on appearance; the result only updates the settings and the
				// license label.
				await CheckForWinLicense(false);
			}

			isEnglishPreferredLanguage = AppSettings.PreferredLanguage == "en";
			LastName.IsVisible = !isEnglishPreferredLanguage;
			LastNameLabel.IsVisible = !isEnglishPreferredLanguage;

			// Catches a verification picked up by UpdateCachedMemberInfo after the constructor
			// showed the button.
			if (emailExists && App.ActiveProfile.IsEmailVerified)
			{
				EmailSaveButton.IsVisible = false;
			}

			ViewModel.IsBusy = false;

		}


		protected override async void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Copies each public instance property of the member record m onto App.ActiveProfile when
		/// it differs. Id, DeviceInfo and PreferredLanguage are skipped, so the local language
		/// choice is kept. The copy is saved locally once, if at least one property was copied. A
		/// null m leaves the profile untouched.
		/// </summary>
		private async Task UpdateCachedMemberInfo(Member m)
		{
			if (m == null)
				return;
			int updateCount = 0;
			var memberType = typeof(Member);
			// Current values are read from a clone so that properties already written to
			// App.ActiveProfile in this loop do not change later comparisons.
			var clonedMember = App.ActiveProfile.Clone<Member>();
			foreach (var prop in m.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (prop.Name == "Id" || prop.Name == "DeviceInfo" || prop.Name == "PreferredLanguage")
				{
					continue;
				}
				var valToUpdate = memberType.GetProperty(prop.Name).GetValue(m, null);
				var currentVal = memberType.GetProperty(prop.Name).GetValue(clonedMember, null);

				// A missing symptom-report time on the record is set, on both the record and the
				// profile, to the default DateTime plus one day, and the record is saved at once;
				// this branch does not add to updateCount.
				if ((prop.Name == "LastSymptomReportAt") && valToUpdate == null)
				{
					m.LastSymptomReportAt = App.ActiveProfile.LastSymptomReportAt = new DateTimeOffset?(new DateTime().AddDays(1));
					await DbMembers.Instance.SaveMemberAsync(m, false);
				}
				else if (prop.Name == "IsEmailVerified" && valToUpdate != null && (bool)valToUpdate && !(bool)currentVal)
				{
					App.ActiveProfile.IsEmailVerified = true;
					EmailSaveButton.IsVisible = false;
					updateCount++;
				}
				else if (prop.Name == "Email" && (String.IsNullOrEmpty(valToUpdate?.ToString()) && !String.IsNullOrEmpty(currentVal?.ToString())))
				{
					EmailEntry.Text = string.Empty;
					App.ActiveProfile.Email = string.Empty;
					EmailSaveButton.IsVisible = false;
					updateCount++;
				}
				else if (!Equals(valToUpdate, currentVal))
				{
					memberType.GetProperty(prop.Name).SetValue(App.ActiveProfile, valToUpdate);
					updateCount++;
				}
			}
			// Nothing is written when the record and the profile already agree.
			if (updateCount > 0)
			{
				await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
			}
		}

		/// <summary>
		/// Chooses the confirmation text by language code, with English as the fallback for any
		/// code other than "om" and "am".
		/// </summary>
		private string GetLangChangePrompt(string lang)
		{
			return
				lang switch
				{
					"om" => AppStrings.ToAfanOromo,
					"am" => AppStrings.ToAmharic,
					_ => AppStrings.ToEnglish
				};
		}

		/// <summary>
		/// Shows the save button and its line when any name field differs from the stored name,
		/// ignoring case and surrounding spaces; a change that only alters case keeps it hidden.
		/// </summary>
		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			string fnc = FirstName.Text?.Trim()?.ToLower();
			string snc = SecondName.Text?.Trim()?.ToLower();
			string lnc = LastName.Text?.Trim()?.ToLower();
			SaveButton.IsVisible = SaveButtonLine.IsVisible = (App.ActiveProfile.FirstName.ToLower() != fnc
				|| App.ActiveProfile.SecondName.ToLower() != snc
				|| App.ActiveProfile.LastName.ToLower() != lnc);
			// Any name edit restarts the tap count that EasterEggLabel_Tapped checks.
			_secCount = 0;
		}

		/// <summary>
		/// Validates and title-cases each name that is non-empty and differs from the stored one
		/// ignoring case; an empty field keeps the stored name. A name that passes is written to
		/// the profile at once, so when a later name fails, earlier ones are already changed on the
		/// profile but not saved. The member record is then saved first and the local copy only
		/// after that succeeds.
		/// </summary>
		private async void SaveButton_Clicked(object sender, EventArgs e)
		{
			string fn = FirstName.Text?.Trim();
			string sn = SecondName.Text?.Trim();
			string ln = LastName.Text?.Trim();
			string firstAndLastNamePattern = "^[a-zA-Z]{2,}$";  //First name and Last name (Both must be composed of at least 2 english letters only)
			// Second name must start with an ASCII letter followed by letters or dots, so "J."
			// passes but ".J" and "J-K" do not.
			string secondNamePattern = @"^[a-zA-Z][a-zA-Z\.]*$";

			if (!string.IsNullOrEmpty(fn) && fn.ToLower() != App.ActiveProfile.FirstName.ToLower())
			{
				if (!(new Regex(firstAndLastNamePattern)).IsMatch(fn))
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.FullNamePatternMatchFail, AppStrings.OK);
					return;
				}
				// Title case uses the current culture; for example "abc" becomes "Abc".
				fn = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(fn);
				FirstName.Text = fn;
				App.ActiveProfile.FirstName = fn;
			}
			if (!string.IsNullOrEmpty(sn) && sn.ToLower() != App.ActiveProfile.SecondName.ToLower())
			{
				if (!(new Regex(secondNamePattern)).IsMatch(sn))
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.UserNamePatternMatchFail, AppStrings.OK);
					return;
				}
				sn = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(sn);
				SecondName.Text = sn;
				App.ActiveProfile.SecondName = sn;
			}
			if (!string.IsNullOrEmpty(ln) && ln.ToLower() != App.ActiveProfile.LastName.ToLower())
			{
				if (!(new Regex(firstAndLastNamePattern)).IsMatch(ln))
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.FullNamePatternMatchFail, AppStrings.OK);
					return;
				}
				ln = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ln);
				LastName.Text = ln;
				App.ActiveProfile.LastName = ln;
			}

			Member memberRecord = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
			if (memberRecord != null)
			{
				memberRecord.FirstName = App.ActiveProfile.FirstName;
				memberRecord.SecondName = App.ActiveProfile.SecondName;
				memberRecord.LastName = App.ActiveProfile.LastName;
			}
			// A missing record counts as a failure as well; on failure the profile keeps the new
			// names but the local copy is not saved and the save button stays visible.
			if (memberRecord == null || !await DbMembers.Instance.SaveMemberAsync(memberRecord))
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
				return;
			}
			await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);

			SaveButton.IsVisible = SaveButtonLine.IsVisible = false;
		}

		private void IsCheckUpdateEnabled_Toggled(object sender, ToggledEventArgs e)
		{
			// Stored right away; no other setting changes with it.
			AppSettings.IsCheckUpdateEnabled = e.Value;
		}

		/// <summary>
		/// The trimmed, lower-cased code-entry text is encoded with Encoding.Default, and its bytes
		/// are turned into hex without dashes and compared with fixed hex strings. One word matches
		/// only on the ninth tap since the counter was last reset (count 8) and turns admin mode
		/// on. Another matches only on the third tap (count 2), restarts the count and returns. A
		/// third word matches at any count and turns admin mode off. Both admin-mode cases clear
		/// the entry and restart home navigation.
		/// </summary>
		private void EasterEggLabel_Tapped(object sender, EventArgs e)
		{
			bool doReset = false;
			var keyword = ValidationCode.Text?.Trim()?.ToLower() ?? string.Empty;
			if (_secCount == 8 && BitConverter.ToString(Encoding.Default.GetBytes(keyword)).Replace("-", "") == "6E6167616C636869")
			{
				doReset = true;
				AppSettings.IsAdminModeEnabled = true;
			}
			else if (_secCount == 2 && BitConverter.ToString(Encoding.Default.GetBytes(keyword)).Replace("-", "") == "6C6F67696E")
			{
				doReset = true;
				_secCount = 0;
				return;
			}
			else if (BitConverter.ToString(Encoding.Default.GetBytes(keyword)).Replace("-", "") == "7265736574")
			{
				AppSettings.IsAdminModeEnabled = false;
				doReset = true;
			}
			// Counts every tap that does not take the early return, including taps with
			// non-matching text.
			_secCount++;

			if (doReset)
			{
				ValidationCode.Text = string.Empty;
				if (doReset)
				{
					App.Instance.RestartHomeNavigation();
				}
			}
		}
		/// <summary>
		/// Handles the Checked change of the language radio buttons. Each switch raises the event
		/// for the button being unchecked too, so only the newly checked one is acted on. The
		/// language code is the first two characters of the button's CustomTag. A confirmed change
		/// is stored on the profile and, for the host member, in AppSettings, then home navigation
		/// is restarted with the new interface.
		/// </summary>
		private async void OnLangUiRadioButtonChanged(object sender, CheckedChangedEventArgs e)
		{
			if (!(sender is RadioButton radioButton))
				return;

			if (!e.Value)
				return;

			var tag = radioButton.GetValue(Custom.CustomTag.TagProperty)?.ToString();

			if (String.IsNullOrEmpty(tag))
				return;

			// Assumes a tag of at least two characters; a one-character tag would throw here.
			string selectedLanguage = tag.Substring(0, 2);
			if (selectedLanguage != langBefore)
			{
				// The prompt text is chosen by the profile's current language, not the selected
				// one.
				string prompt = GetLangChangePrompt(App.ActiveProfile.PreferredLanguage);
				bool doChange = promptOnLanguageChange ? await DisplayAlert( AppStrings.AppName, prompt, AppStrings.OK, AppStrings.Cancel) : true;
				if (doChange)
				{
					App.UserInterfaceLanguage = App.ActiveProfile.PreferredLanguage = selectedLanguage;
					// Only the host member's choice becomes the app-wide preferred language;
					// another active profile changes only its own record.
					if (App.ActiveProfile.MemberId == AppSettings.HostMemberId)
					{
						AppSettings.PreferredLanguage = selectedLanguage;
					}
					await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
					App.Instance.RestartHomeNavigation(IsToSetUi: true);
				}
				else
				{
					// Re-checks the previous button; its event then matches langBefore and does
					// nothing further.
					SetLanguageRadioButton(langBefore);
				}
			}
		}

		/// <summary>
		/// Checks the button for "om" or "am", or the English button for any other value including
		/// null.
		/// </summary>
		private void SetLanguageRadioButton(string lang)
		{
			switch (lang)
			{
				case "om":
					omLanguage.IsChecked = true;
					return;
				case "am":
					amLanguage.IsChecked = true;
					return;
				default:
					enLanguage.IsChecked = true;
					return;
			}
		}

		private async void Profile_Clicked(object sender, EventArgs e)
		{
			// Switching person is blocked while a new profile is being added.
			if (AppSettings.HasStartedAddingProfile)
				return;
			await Profile.TestAndSwitchPerson();
		}

		private void TitleEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TitleEntry.Text == null) return;
			// The title save button appears only when no title is stored yet and the trimmed entry
			// has at least two characters.
			TitleSaveButton.IsVisible = string.IsNullOrWhiteSpace(App.ActiveProfile.Title) && TitleEntry.Text.Trim().Length > 1;
		}

		private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (EmailEntry.Text == null) return;
			// Any edit sets the button back to Save, so a changed address must be saved before it
			// can be verified.
			EmailSaveButtonLabel(true);
			EmailSaveButton.IsVisible = (!string.IsNullOrEmpty(EmailEntry.Text)  && !App.ActiveProfile.IsEmailVerified)
				|| (!EmailEntry.IsReadOnly && EmailEntry.Text.Trim().Length > 5);
		}

		/// <summary>
		/// Acts according to the button's current text. In Save mode the address is checked for
		/// format and for an existing owner before it is stored locally as unverified, and the
		/// button switches to Verify. In Verify mode Utils.TryToVerifyEmail is called; when it
		/// returns true the user is told to return after verifying and home navigation restarts,
		/// and when it returns false nothing else happens.
		/// </summary>
		private async void EmailSaveVerifyButton_Clicked(object sender, EventArgs e)
		{
			if (!(sender is Button b))
				return;
			if (EmailEntry.Text == null) return;

			bool isSaveMode = b.Text == AppStrings.SettingsSave;

			// The trimmed address is written back to the field, which raises
			// EmailEntry_TextChanged and resets the label to Save.
			string emailAddress = EmailEntry.Text = EmailEntry.Text.Trim();

			if (isSaveMode)
			{
				if (!emailAddress.IsEmailValid() )
				{
					await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format(AppStrings.EmailAddressIsNotValid, emailAddress), AppStrings.OK);
					return;
				}
				var (memberInTable, emailCheckSuccess) = await DbMembers.Instance.GetMemberByEmailAsync(emailAddress);
				// An address held by another member is reported before a failed lookup, so the
				// failure message appears only when no member was found.
				if (memberInTable != null)
				{
					await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format(AppStrings.EmailAddressIsUse, emailAddress), AppStrings.OK);
					return;
				}
				else if (!emailCheckSuccess)
				{
					await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format(AppStrings.EmailAddressCantBeChecked, emailAddress), AppStrings.OK);
					return;
				}
				App.ActiveProfile.Email = emailAddress;
				App.ActiveProfile.IsEmailVerified = false;
				await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
				// Stored address, not yet verified: the label becomes Verify for the next click.
				EmailSaveButtonLabel();
			}
			else if (await Utils.TryToVerifyEmail(App.ActiveProfile.MemberId, emailAddress))
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.PleaseResturnAfterVerifyingEmail, AppStrings.OK);
				App.Instance.RestartHomeNavigation();
			}

		}

		private void EmailSaveButtonLabel(bool isReset = false)
		{
			// isReset forces the Save label even when an unverified address is stored.
			if (!isReset && !string.IsNullOrEmpty(App.ActiveProfile.Email) && !App.ActiveProfile.IsEmailVerified)
			{
				EmailSaveButton.Text = AppStrings.VerifyYourEmail;
			}
			else
			{
				EmailSaveButton.Text = AppStrings.SettingsSave;
			}
		}

		private void ValidationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (ValidationCode.Text == null) return;
			if (AppSettings.IsClinicalAdmin)
			{
				// Admin mode expects a 9-digit User ID, so the button appears from nine characters
				// on. Otherwise it appears from 19, the length of a code written as four groups of
				// four digits with three spaces.
				VeriCodeSaveButton.IsVisible = ValidationCode.Text.Trim().Length > 8;
			}
			else
			{
				VeriCodeSaveButton.IsVisible = ValidationCode.Text.Trim().Length > 18;
			}
		}

        /// <summary>
        /// Two paths. In clinical-admin mode the entry is another member's User ID, and after two
        /// confirmations a chosen access-level flag is ORed into that member's PermissionFlags. The
        /// outcome is logged to DbSystemLogs and the entry is cleared only on success. Otherwise
        /// the entry is cleared and compared with fixed activation codes that change the user's own
        /// record. Text matching no code has no further effect.
        /// </summary>
        private async void VeriCodeSaveButton_Clicked(object sender, System.EventArgs e)
        {
            string veriCode = ValidationCode.Text?.Trim() ?? string.Empty;
            bool isOk = false;
            int memberId = 0;
            Member m = null;

            if (AppSettings.IsClinicalAdmin)// Try granting access permission to subject
            {
                //1. Validate User ID:
                if (veriCode.Length != 9 || (!veriCode.IsNumber()))
                {
                    await DisplayAlert("Invalid User ID!", "User ID must be a 9-digit number.", AppStrings.OK);
                    return;
                }
                // Any nine-digit value fits in an int, whose maximum is 2,147,483,647.
                if (!int.TryParse(veriCode, out memberId))
                {
                    await DisplayAlert("Invalid User ID!", "User ID must be a 9-digit number.", AppStrings.OK);
                    return;
                }
                if (memberId == App.ActiveProfile.MemberId)
                {
                    await DisplayAlert(AppStrings.AppName, "Why do you want to grant permission to yourself?\n\nYou already have that permission. You're the Boss ;-)", AppStrings.OK);
                    return;
                }
                m = await DbMembers.Instance.GetMemberByIdAsync(memberId);//No need to update because data is already latest from server
                if (m == null)
                {
                    await DisplayAlert(AppStrings.AppName, $"No user exists with User ID {memberId}. Please check and try again.", AppStrings.OK);
                    return;
                }
                // Checks run from the highest level down, and an existing flag blocks granting it
                // or any lower level. For example, a member holding IsClinician who is offered
                // Level 3 is stopped by the Level 2 check; Level 1 is granted whenever
                // IsClinicianPlus is not yet set.
                if ((m.PermissionFlags & (long)PermissionFlag.IsClinicianPlus) == (long)PermissionFlag.IsClinicianPlus)
                {
                    await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 1 (ClinicianPlus)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                    return;
                }
                
                //2. Confirm the intent to grant access permission to subject
                isOk = await DisplayAlert("STEP 1 of 2", $"Please take extra care when you grant permission as unintended mistakes can happen. Use the full name and telephone number shown below to validate it's the intended person.\n\nTo grant access permission to:   {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()}\nwith telephone number:   {m.TelNumber}.\n\nProceed with granting access permission?", AppStrings.OK, AppStrings.Cancel);
                if (!isOk) return;

                //3. Grant access permission to subject
                string accessType = await Application.Current.MainPage.DisplayActionSheet("STEP 2 of 2:\nPlease choose Access Level.", AppStrings.Cancel, null, "Level 1: ClinicalPlus", "Level 2: Clinical", "Level 3: Nurse & Related", "Level 4: Medical Student");

                // The action sheet returns null or the cancel text when dismissed; either ends the
                // grant with no change.
                if (accessType == null || accessType == AppStrings.Cancel) return;
                if (accessType.StartsWith("Level 1"))
                {
                    // Flags are only added with OR and never cleared, so lower-level flags the
                    // member already holds stay set.
                    m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinicianPlus;
                }
                else
                {
                    if ((m.PermissionFlags & (long)PermissionFlag.IsClinician) == (long)PermissionFlag.IsClinician)
                    {
                        await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 2 (Clinician)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                        return;
                    }
                    if (accessType.StartsWith("Level 2"))
                    {
                        m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinician;
                    }
                    else
                    {
                        if ((m.PermissionFlags & (long)PermissionFlag.IsNurseAndRelated) == (long)PermissionFlag.IsNurseAndRelated)
                        {
                            await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 3 (Nurse & Related)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                            return;
                        }
                        if (accessType.StartsWith("Level 3"))
                        {
                            m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsNurseAndRelated;
                        }
                        else
                        {
                            if ((m.PermissionFlags & (long)PermissionFlag.IsMedicalStudent) == (long)PermissionFlag.IsMedicalStudent)
                            {
                                await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 4 (Medical Student)' access permission and no need to grant same permission.", AppStrings.OK);
                                return;
                            }
                            if (accessType.StartsWith("Level 4"))
                            {
                                m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsMedicalStudent;
                            }
                        }
                    }
                }
                isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                // One timestamp serves as both creation and update time of the log entry.
                var systemTime = DateTime.Now;
                if (isOk)
                {
                    await DisplayAlert(AppStrings.AppName, $"Access permission of '{accessType}' is successfully granted to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()}.", AppStrings.OK);
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "GrantingAccessPermissionByClinicalAdmin",
                        LogEntry = $"{accessType} access permission was granted to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} by {(App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName + " " + App.ActiveProfile.LastName).Trim()}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                    // The User ID stays in the entry after a failure so the grant can be retried.
                    ValidationCode.Text = string.Empty;
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, $"Attempt to grant access permission of '{accessType}' to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} has failed.\n\nThis is usually due to network problems. Please try again in a while.", AppStrings.OK);
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        IsFailedAction = true,
                        UpdatedAt = systemTime,
                        EntryName = "GrantingAccessPermissionByClinicalAdmin",
                        LogEntry = $"{accessType} access permission granting to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} by {(App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName + " " + App.ActiveProfile.LastName).Trim()} has failed."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                return;
            }

            isOk = false;
            // Cleared before matching, so every attempt, valid or not, empties the field.
            ValidationCode.Text = string.Empty;
            if (veriCode == CONSTANT.ClinicianPlusActivationCode)//Clinician+ Authentication code
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                // A missing record leaves isOk false, which leads to the general error alert.
                if (m != null) m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinicianPlus;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    // ClinicianPlus sets both in-memory flags; the Clinician code below sets only
                    // IsClinician.
                    App.IsClinician = App.IsClinicianPlus = true;
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "IsClinicianPlus",
                        LogEntry = $"Member permission set to {PermissionFlag.IsClinicianPlus} with activation code {veriCode}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode == CONSTANT.ClinicianActivationCode)
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                if (m != null) m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinician;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    App.IsClinician = true;
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "IsClinician",
                        LogEntry = $"Member permission set to {PermissionFlag.IsClinician} with activation code {veriCode}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode == "1234 8765 4321 0901")
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                // This code ORs a flag into ClinicalStatus rather than into PermissionFlags.
                if (m != null) m.ClinicalStatus = m.ClinicalStatus | (long)ClinicalStatus.Patient_Public_COVID19_Monitor;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessRemoteMonitoringPublic, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "Patient_Public_COVID19_Monitor",
                        LogEntry = $"Subject clinical status set to {ClinicalStatus.Patient_Public_COVID19_Monitor} with activation code {veriCode}. "
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode.StartsWith("7706 5438 9917 "))
            {
                // The prefix is 15 characters long, so Substring(14) keeps its trailing space, as
                // in " 9001"; int.TryParse accepts the leading white space by default. Here
                // memberId holds the organization number.
                if (Int32.TryParse(veriCode.Substring(14), out memberId))//9001-9998
                {
                    // Numbers outside 9001–9998 are rejected as invalid entries; numbers inside
                    // the range other than 9001 get the not-operational message.
                    if (memberId > 9998 || memberId < 9001)
                    {
                        await DisplayAlert(AppStrings.AppName, AppStrings.InvalidActionCommandEntry, AppStrings.OK);
                        return;
                    }
                    else if (memberId != 9001)
                    {
                        await DisplayAlert(AppStrings.AppName, String.Format(AppStrings.OrganizationalIdNotOperational, memberId), AppStrings.OK);
                        return;
                    }
                    m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                    if (m != null) m.OrganizationId = memberId;//This have to be set to 9001
                    if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                    if (isOk)
                    {
                        // The local profile is updated in memory only; it is not saved to the
                        // local store here.
                        App.ActiveProfile.OrganizationId = memberId;
                        await DisplayAlert(AppStrings.AppName, String.Format(AppStrings.SuccessRemoteMonitoringInternal, memberId), AppStrings.OK);
                        var systemTime = DateTime.Now;
                        SystemLog s = new SystemLog
                        {
                            LogCreatorId = App.ActiveProfile.MemberId,
                            SubjectId = m.MemberId,
                            CreatedAt = systemTime,
                            UpdatedAt = systemTime,
                            EntryName = "Patient_Internal_COVID19_Monitor",
                            LogEntry = $"Person with this account added to Organization {memberId} for Remote Monitoring using activation code {veriCode}."
                        };
                        isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                    }
                    else
                    {
                        await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.InvalidActionCommandEntry, AppStrings.OK);
                }

            }
        }

        private async void CheckForWinLicenseButton_Clicked(object sender, EventArgs e)
        {
            await this.CheckForWinLicense(true);
        }

        /// <summary>
        /// Runs the license command and stores the result in AppSettings. With isToDisplayMessage,
        /// a busy message is shown, a further three-second wait follows the command, and the result
        /// is announced. A successful result marks the app licensed and stores ReturnInteger as the
        /// licensed health-center id. A non-null unsuccessful result marks it unlicensed. A null
        /// result leaves the stored state unchanged.
        /// </summary>
        private async Task CheckForWinLicense(bool isToDisplayMessage = false)
        {
            if (isToDisplayMessage)
            {
                ViewModel.IsBusy = true;
            }
            if (isToDisplayMessage)
            {
                ViewModel.BusyMessage = $"Checking for Windows License...\nIt may take a little while to check for 'Fayyaa Ko' App license on Windows 10.";
            }
            var cmdObject = await CustomCommands.Instance.CheckForWinLicense();
            if (isToDisplayMessage)
            {
                await Task.Delay(3000);
            }
            if (isToDisplayMessage)
            {
                ViewModel.IsBusy = false;
            }
            if (cmdObject != null && cmdObject.IsSuccess)
            {
                AppSettings.IsAppLisensedForUWP = true;
                AppSettings.WindowsLicensedHealthCenterId = cmdObject.ReturnInteger;
                if (isToDisplayMessage)
                {
                    await DisplayAlert(AppStrings.AppName, $"License exists for Windows 10.", AppStrings.OK);
                }
            }
            else if (cmdObject != null)
            {
                AppSettings.IsAppLisensedForUWP = false;
                if (isToDisplayMessage)
                {
                    await DisplayAlert(AppStrings.AppName, $"License does not exist for Windows 10.", AppStrings.OK);
                }
            }
            else if (isToDisplayMessage)
            {
                await DisplayAlert(AppStrings.AppName, $"Cound not determine if License exists for Windows 10 due to connection problem. Please check again in a while.", AppStrings.OK);
            }
            // Passes true even on the silent check from OnAppearing, so an unlicensed state always
            // gets the red background here.
            this.ShowLicenseStatusInSettings(true);
        }

        /// <summary>
        /// hasJustChecked only changes how an unlicensed state looks: white text on red after a
        /// check, red text on a clear background otherwise.
        /// </summary>
        private void ShowLicenseStatusInSettings(bool hasJustChecked = false)
        {
            if (AppSettings.IsAppLisensedForUWP)
            {
                UWPLicenseStatementLabel.Text = $"Licensed for Windows OS.";
                UWPLicenseStatementLabel.TextColor = Color.Green;
                UWPLicenseStatementLabel.Background = new SolidColorBrush(Color.Transparent);
            }
            else
            {
                UWPLicenseStatementLabel.Text = $"NOT Licensed for Windows OS.";
                UWPLicenseStatementLabel.Background = hasJustChecked ? new SolidColorBrush(Color.Red) : new SolidColorBrush(Color.Transparent);
                UWPLicenseStatementLabel.TextColor = hasJustChecked ? Color.White : Color.Red;
                // An unlicensed state also clears AppSettings.DateString.
                AppSettings.DateString = String.Empty;
            }
        }

        private void HideClinicalAdminReminder_Tapped(object sender, EventArgs e)
        {
            // The hidden flag is stored in AppSettings, so the reminder stays hidden on later
            // visits.
            AppSettings.IsClinicalAdminReminderHidden = true;
            this.ViewModel.IsClinicalAdminInfoPanelVisible = AppSettings.IsClinicalAdmin && !AppSettings.IsClinicalAdminReminderHidden;
        }

        /// <summary>
        /// Accepts a title only from a fixed list, after trimming and dropping one trailing dot. It
        /// is saved to the member record first, and only on success to the local profile, after
        /// which the field becomes read-only. A title not in the list shows the accepted titles
        /// instead.
        /// </summary>
        private async void SaveMemberTitle(object sender, EventArgs e)
        {

            if (TitleEntry.Text != null)
            {
                // The trimmed text is written back so the field shows what is checked, but a
                // dropped trailing dot is not written back.
                TitleEntry.Text = TitleEntry.Text.Trim();
                string Title = TitleEntry.Text;

                //Validation: Stop inverted or unacceptable member titles
                if (Title.Length > 1 && Title.EndsWith("."))
                {
                    // For example "Dr." becomes "Dr", which then passes the list check, while the
                    // field keeps showing "Dr.".
                    Title = Title.Substring(0, Title.Length - 1);
                }

                // Padding both the list and the title with spaces makes only whole entries match,
                // so "M" or "Nurs" is refused even though the list contains them as fragments, and
                // a title with a space, such as "Mr Mrs", is refused as a run of entries. An empty
                // title becomes two spaces, which never occurs in the list. The match is
                // case-sensitive, so "mr" is refused.
                if(!Title.Contains(" ") && " Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr ኦቦ ኣዴ ዱ/ሬ አቶ ወ/ሮ ወ/ት ዶ/ር ነርስ ፕ/ር ".Contains(" "+Title+" "))
                {
                    // A wait indicator covers the member-record read and save.
                    await PleaseWait.Start(AppStrings.UpdatingTitle, AppStrings.UpdatingTitleMore);

                    Member? TheMemberRecord = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);

                    bool SavedSuccessfully = false;

                    // A missing member record is only logged. SavedSuccessfully stays false, so
                    // the user still sees the error alert.
                    if (TheMemberRecord == null)
                    {
                        DateTime DateTimeNow = DateTime.Now;

                        SystemLog ErrorLogInformation = new SystemLog
                        {
                            LogCreatorId = App.ActiveProfile.MemberId,
                            CreatedAt = DateTimeNow,
                            UpdatedAt = DateTimeNow,
                            EntryName = "MissingMemberAccount",
                            Comments = "This can be ignored for Debug Member IDs that start with 9xxxxxxxxx.",
                            LogEntry = String.Format("GetMemberByIdAsync({0}) returned a null result.", App.ActiveProfile.MemberId)
                        };

                        await DbSystemLogs.Instance.SaveSystemLogAsync(ErrorLogInformation);
                    }
                    else
                    {
                        TheMemberRecord.Title = Title;
                        SavedSuccessfully = await DbMembers.Instance.SaveMemberAsync(TheMemberRecord);
                    }

                    // The wait indicator is closed on both outcomes before any alert is shown.
                    await PleaseWait.Finish();

                    if (SavedSuccessfully)
                    {
                        App.ActiveProfile.Title = Title;
                        // Locks the title as the constructor does for a stored title, so a later
                        // visit opens with it read-only too.
                        TitleEntry.IsReadOnly = true;
                        TitleSaveButton.IsVisible = false;

                        App.ActiveProfile.Title = Title;
                        await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);

                        await DisplayAlert(AppStrings.AppName, AppStrings.TitleSuccessfullyUpdated, AppStrings.OK);
                    }
                    else
                    {
                        // Clearing the field raises TitleEntry_TextChanged, which hides the save
                        // button until a new title is typed.
                        TitleEntry.Text = String.Empty;
                        await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                    }

                    return;
                }

                // This is reached only when the title is not in the list. The titles shown here
                // must match the list above.
                await DisplayAlert(AppStrings.AppName, string.Format(AppStrings.AcceptableTitles, "Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr",
                    "ኦቦ ኣዴ ዱ/ሬ አቶ ወ/ሮ ወ/ት ዶ/ር ነርስ ፕ/ር", AppStrings.PleaseCorrectAndTryAgain), AppStrings.OK);
            }
        }
	}
}
