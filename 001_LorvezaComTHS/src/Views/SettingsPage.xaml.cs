using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Services;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Plugin.LatestVersion;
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

using static Lorveza.Com.THS.Data.DataPersistency;
using Lorveza.Com.THS.Extensions;
using System.Text;

namespace Lorveza.Com.THS.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		private string langBefore;
		private int _secCount;

		bool isEnglishPreferredLanguage;
		bool promptOnLanguageChange;
		bool emailExists;

		public SettingsPage()
		{
			InitializeComponent();
			AppShell.Instance.OnSettingsPageNavigatingEventHandler += OnSettingsPageNavigating;


			var langMob = DependencyService.Get<ITelephoneInfo>()?.GetNumber();
			var telNumberStr = !string.IsNullOrEmpty(langMob) ? "+" + langMob : string.Empty;
			if (!string.IsNullOrEmpty(langMob) && langMob.StartsWith("251"))
			{
				var m = Regex.Match(langMob, @"(251)(\d{2})(\d{3})(\d{4})$");
				if (m.Success)
				{
					telNumberStr = "+" + m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value + " " + m.Groups[4].Value;
				}
			}
			TelNumber.Text = telNumberStr;

			FirstName.Text = App.ActiveProfile.FirstName;
			SecondName.Text = App.ActiveProfile.SecondName;
			LastName.Text = App.ActiveProfile.LastName;
			RegNumber.Text = App.ActiveProfile.MemberId > 0 ? App.ActiveProfile.MemberId.ToString() : string.Empty;
			HealthCenterName.Text = App.ActiveProfile.HealthCenterName;
			TitleEntry.Text = App.ActiveProfile.Title;
			EmailEntry.Text = App.ActiveProfile.Email;

			string ha = !string.IsNullOrEmpty(App.ActiveProfile.HouseNumber) ? string.Format(AppStrings.SettingFormattedAddressHouseNo, App.ActiveProfile.HouseNumber) + "\n" : string.Empty;
			string ln = !string.IsNullOrEmpty(App.ActiveProfile.Locality) ? string.Format(AppStrings.SettingFormattedAddressLocality, App.ActiveProfile.Locality) + "\n" : string.Empty;
			string ct = !string.IsNullOrEmpty(App.ActiveProfile.CityOrTown) ? App.ActiveProfile.CityOrTown : string.Empty;

			string formattedAddress = string.Format(AppStrings.SettingFormattedAddress, ha, ln, ct, App.ActiveProfile.District, App.ActiveProfile.Zone, App.ActiveProfile.Region);
			formattedAddress = formattedAddress.Replace("\r", "\n").Replace("\n\n", "\n");

			Address.Text = formattedAddress.Replace("\n\n", "\n"); ;

			UWPLicensePanel.IsVisible = Device.RuntimePlatform == "UWP";
			UWPLicenseLine.IsVisible = Device.RuntimePlatform == "UWP";

			emailExists = !String.IsNullOrEmpty(EmailEntry.Text);

			TitleEntry.IsReadOnly = !string.IsNullOrWhiteSpace(App.ActiveProfile.Title);
			EmailEntry.IsReadOnly = emailExists && App.ActiveProfile.IsEmailVerified;

			if (emailExists && !App.ActiveProfile.IsEmailVerified)
			{
				EmailSaveButtonLabel();
			}
			else
			{
				EmailSaveButton.IsVisible = false;
			}

			AppSettings.IsClinicalAdmin = false;
		}

		private void OnSettingsPageNavigating(object sender, string e)
		{
		}

		protected override async void OnAppearing()
		{

			base.OnAppearing();
			langBefore = App.ActiveProfile.PreferredLanguage;
			ViewModel.IsBusy = true;

			if (string.IsNullOrEmpty(App.ActiveProfile.HealthCenterName))
			{
				var hc = await DbHealthCenters.Instance.GetHealthCenterByCenterIdAsync(App.ActiveProfile.HealthCenterId);
				if (hc != null && hc.FullName != null && hc.FullName.Contains("|"))
				{
					var fullNameItems = hc.FullName.Split('|');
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
				}
			}

			var m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
			await UpdateCachedMemberInfo(m);


			if (m != null)
			{
				AppSettings.IsClinicalAdmin = (m.PermissionFlags & 536870912L) == 536870912L;
				if (AppSettings.IsClinicalAdmin)
				{
					VeriCodeSaveButton.Text = AppStrings.GrantPermission;
					ValidationCode.IsPassword = false;
					ValidationCode.Placeholder = "used for Clinical Admin tasks";
				}
			}

			ViewModel.IsClinicalAdminInfoPanelVisible = AppSettings.IsClinicalAdmin && !AppSettings.IsClinicalAdminReminderHidden;

			if (Device.RuntimePlatform != "UWP")
			{
				ValidationCodePanel.Orientation = StackOrientation.Vertical;
			}
			SetLanguageRadioButton(langBefore);

			if (AppSettings.HostMemberId == 0)
				return;

			Profile.ShowInHeader(ProfileToolBarItem, false);

			CheckUpdateToggleSwitch.IsToggled = AppSettings.IsCheckUpdateEnabled;

			if (Device.RuntimePlatform == "UWP")
			{
				await CheckForWinLicense(false);
			}

			isEnglishPreferredLanguage = AppSettings.PreferredLanguage == "en";
			LastName.IsVisible = !isEnglishPreferredLanguage;
			LastNameLabel.IsVisible = !isEnglishPreferredLanguage;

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

		private async Task UpdateCachedMemberInfo(Member m)
		{
			if (m == null)
				return;
			int updateCount = 0;
			var memberType = typeof(Member);
			var clonedMember = App.ActiveProfile.Clone<Member>();
			foreach (var prop in m.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (prop.Name == "Id" || prop.Name == "DeviceInfo" || prop.Name == "PreferredLanguage")
				{
					continue;
				}
				var valToUpdate = memberType.GetProperty(prop.Name).GetValue(m, null);
				var currentVal = memberType.GetProperty(prop.Name).GetValue(clonedMember, null);

				if ((prop.Name == "LastSymptomReportAt") && valToUpdate == null)
				{
					m.LastSymptomReportAt = App.ActiveProfile.LastSymptomReportAt = new DateTimeOffset?(new DateTime().AddDays(1));
					await DbMembers.Instance.SaveMemberAsync(m, false);
				}
				else if (prop.Name == "IsEmailVerified" && valToUpdate != null && (bool)valToUpdate && !(bool)currentVal)
				{
					App.ActiveProfile.IsEmailVerified = true;
					EmailSaveButton.IsVisible = false;
				}
				else if (prop.Name == "Email" && (String.IsNullOrEmpty(valToUpdate?.ToString()) && !String.IsNullOrEmpty(currentVal?.ToString())))
				{
					EmailEntry.Text = string.Empty;
					App.ActiveProfile.Email = string.Empty;
					EmailSaveButton.IsVisible = false;
				}
				else if (!Equals(valToUpdate, currentVal))
				{
					memberType.GetProperty(prop.Name).SetValue(App.ActiveProfile, valToUpdate);
					updateCount++;
				}
			}
			if (updateCount > 0)
			{
				await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
			}
		}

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

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			string fnc = FirstName.Text?.Trim()?.ToLower();
			string snc = SecondName.Text?.Trim()?.ToLower();
			string lnc = LastName.Text?.Trim()?.ToLower();
			SaveButton.IsVisible = SaveButtonLine.IsVisible = (App.ActiveProfile.FirstName.ToLower() != fnc
				|| App.ActiveProfile.SecondName.ToLower() != snc
				|| App.ActiveProfile.LastName.ToLower() != lnc);
			_secCount = 0;
		}

		private async void SaveButton_Clicked(object sender, EventArgs e)
		{
			string fn = FirstName.Text?.Trim();
			string sn = SecondName.Text?.Trim();
			string ln = LastName.Text?.Trim();
			string namePattern1 = "^[a-zA-Z]{2,}$";  //First name and Last name (Both must be composed of at least 2 english letters only)
			string namePattern2 = @"^[a-zA-Z][a-zA-Z\.]*$";

			if (!string.IsNullOrEmpty(fn) && fn.ToLower() != App.ActiveProfile.FirstName.ToLower())
			{
				if (!(new Regex(namePattern1)).IsMatch(fn))
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.FullNamePatternMatchFail, AppStrings.OK);
					return;
				}
				fn = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(fn);
				FirstName.Text = fn;
				App.ActiveProfile.FirstName = fn;
			}
			if (!string.IsNullOrEmpty(sn) && sn.ToLower() != App.ActiveProfile.SecondName.ToLower())
			{
				if (!(new Regex(namePattern2)).IsMatch(sn))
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
				if (!(new Regex(namePattern1)).IsMatch(ln))
				{
					await DisplayAlert(AppStrings.AppName, AppStrings.FullNamePatternMatchFail, AppStrings.OK);
					return;
				}
				ln = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ln);
				LastName.Text = ln;
				App.ActiveProfile.LastName = ln;
			}

			SaveButton.IsVisible = SaveButtonLine.IsVisible = false;
		}

		private void IsCheckUpdateEnabled_Toggled(object sender, ToggledEventArgs e)
		{
			AppSettings.IsCheckUpdateEnabled = e.Value;
		}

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
		private async void OnLangUiRadioButtonChanged(object sender, CheckedChangedEventArgs e)
		{
			if (!(sender is RadioButton radioButton))
				return;

			if (!e.Value)
				return;

			var tag = radioButton.GetValue(Custom.CustomTag.TagProperty)?.ToString();

			if (String.IsNullOrEmpty(tag))
				return;

			string selectedLanguage = tag.Substring(0, 2);
			if (selectedLanguage != langBefore)
			{
				string prompt = GetLangChangePrompt(App.ActiveProfile.PreferredLanguage);
				bool doChange = promptOnLanguageChange ? await DisplayAlert( AppStrings.AppName, prompt, AppStrings.OK, AppStrings.Cancel) : true;
				if (doChange)
				{
					App.UserInterfaceLanguage = App.ActiveProfile.PreferredLanguage = selectedLanguage;
					if (App.ActiveProfile.MemberId == AppSettings.HostMemberId)
					{
						AppSettings.PreferredLanguage = selectedLanguage;
					}
					await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
					App.Instance.RestartHomeNavigation(restartSettingsNavigation: true);
				}
				else
				{
					SetLanguageRadioButton(langBefore);
				}
			}
		}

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
			if (AppSettings.HasStartedAddingProfile)
				return;
			await Profile.TestAndSwitchPerson();
		}

		private void TitleEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TitleEntry.Text == null) return;
			TitleSaveButton.IsVisible = string.IsNullOrWhiteSpace(App.ActiveProfile.Title) && TitleEntry.Text.Trim().Length > 1;
		}

		private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (EmailEntry.Text == null) return;
			EmailSaveButtonLabel(true);
			EmailSaveButton.IsVisible = (!string.IsNullOrEmpty(EmailEntry.Text)  && !App.ActiveProfile.IsEmailVerified)
				|| (!EmailEntry.IsReadOnly && EmailEntry.Text.Trim().Length > 5);
		}

		private async void EmailSaveVerifyButton_Clicked(object sender, EventArgs e)
		{
			if (!(sender is Button b))
				return;
			if (EmailEntry.Text == null) return;

			bool isSaveMode = b.Text == AppStrings.SettingsSave;

			string emailAddress = EmailEntry.Text = EmailEntry.Text.Trim();

			if (isSaveMode)
			{
				if (!emailAddress.IsEmailValid() )
				{
					await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format(AppStrings.EmailAddressIsNotValid, emailAddress), AppStrings.OK);
					return;
				}
				var (memberInTable, emailCheckSuccess) = await DbMembers.Instance.GetMemberByEmailAsync(emailAddress);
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
				VeriCodeSaveButton.IsVisible = ValidationCode.Text.Trim().Length > 8;
			}
			else
			{
				VeriCodeSaveButton.IsVisible = ValidationCode.Text.Trim().Length > 18;
			}
		}
	}
}
