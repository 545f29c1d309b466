using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Converters;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Utilities;
using System;
using Lorveza.Com.THS.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Storage;
using Lorveza.Com.THS.Strings;

namespace Lorveza.Com.THS.Views
{
	public partial class EnrolPage : ContentPage
	{
		#region progressive UI: Vaccine history
		private async Task SaveVaxHistory()
		{
			// Each failed check shows its own alert and adds to the count. Several alerts can
			// appear one after another before the confirmation is skipped.
			int errorCount = 0;
			if (!isYesNoTapped)
			{
				await DisplayAlert(AppStrings.AppName, AppStrings.CovidVaxPleaseAnswerYesNo, AppStrings.OK);
				errorCount++;
			}

			var weeksSinceFirstVax = EntryWeeksSinceFirstVax.Text?.Trim();
			var weeksSinceSecondVax = EntryWeeksSinceSecondVax.Text?.Trim();

			// The first-dose weeks are only read when the user answered yes. If they answered no,
			// weeksSinceFirstVaccination keeps its earlier value.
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

			// Any numeric second-dose entry counts as a second dose, whatever the yes/no answer.
			// An empty entry leaves had2ndCovidVax unchanged.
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
				string message = string.Empty;
				if (hadCovidVax)
				{
					// A value of 0 weeks is worded as "less than a week ago" and 1 as singular.
					// For example, 5 gives the N-weeks text with 5 filled in.
					if (weeksSinceFirstVaccination == 0)
						message = AppStrings.CovidVax1stLessThanOneWeekAgo;
					else if (weeksSinceFirstVaccination == 1)
						message = AppStrings.CovidVax1stOneWeekAgo;
					else
						message = string.Format(AppStrings.CovidVax1stNWeeksAgo, weeksSinceFirstVaccination);
				}
				// The second-dose line is always added, even when there was no first dose. With no
				// first dose, the message then starts with two blank lines.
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

				// Answering No counts as an error, so the panel stays open for the user to edit.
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

			// This runs whether or not the history was accepted. The progressive UI decides what
			// to show next from IsVaxHistoryCompleted.
			await RunProgressiveUserInterface();
		}
		#endregion

		private void IsUserAnEntity_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			AppSettings.IsOrganizationEntity = e.Value;
		}

		private void OnHadCovidVaxCheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// Only radio buttons carry the tag. Any other sender is ignored and is not counted as
			// an answer.
			if (!(sender is RadioButton button))
				return;

			isYesNoTapped = true;

			var tagString = button.GetValue(CustomTag.TagProperty)?.ToString();
			if (string.IsNullOrEmpty(tagString))
				return;

			// Any tag starting with "y" means yes; every other tag means no. The check is
			// case-sensitive.
			hadCovidVax = tagString.StartsWith("y");
		}

		private async Task RegisterUser()
		{
			if (App.IsLogEnabled)
				AppFile.SaveLogText("EnrolUser", $"Start of RegisterUser() method. If this is repeated the method is looping!", "I");

			string clientIpAddress = Network.Current.GetIPv4AddressAsync();
			// An empty IPv4 address is taken to mean there is no network. This only affects the
			// log text.
			var networkAvailable = string.IsNullOrEmpty(clientIpAddress) ? "no" : "yes";
			if (App.IsLogEnabled)
			{
				// Both diagnostic rows share one timestamp so they stay together. Their
				// SortingDateTime values still differ by milliseconds.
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
			BusyIndicatorEnrolPanel.IsVisible = true;

			Title = AppStrings.TitleRegistering;
			// The short delay lets the busy indicator and title render before the long-running
			// work starts.
			await Task.Delay(50);

			_hasChangedDemoTelNumOnce = false;

			bool isTestWebsite = CONSTANT.RestUrl.Contains("staging-api.example");

			if (App.IsLogEnabled)
				AppFile.SaveLogText("EnrolUser", $"Start of enrolling user {App.BuildProfile.FirstName} {App.BuildProfile.SecondName}.", "I");

			using (new ActivityIndicatorScope(BusyIndicatorEnrol, true, 1000))
			{
				ProfileToolBarItem.Text = App.BuildProfile.FirstName;
				DateTime timeOfAccountCreation = DateTime.UtcNow;
				await Task.Delay(50);

				double installLatitude = 0;
				double installLongitude = 0;
				double installAltitude = 0;
				double installAccuracy = 0;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", "To check of InstallGeoLocation has value.", "I");
				// The stored location must have the form "lat;lon;alt;accuracy". Latitude and
				// longitude need at least four decimals, and none of the values may have a sign.
				// Anything else leaves every value at 0. For example, "12.3456;7.8901;15;5" gives
				// latitude 12.3456 and longitude 7.8901.
				if (Regex.IsMatch(AppSettings.InstallGeoLocation, @"^\d+\.\d{4,};\d+\.\d{4,};\d+(?:\.\d+)?;\d+(?:\.\d+)?$"))
				{
					string[] coords = AppSettings.InstallGeoLocation.Split(';');
					double.TryParse(coords[0], out installLatitude);
					double.TryParse(coords[1], out installLongitude);
					double.TryParse(coords[2], out installAltitude);
					double.TryParse(coords[3], out installAccuracy);
				}
				else
				{
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", "InstallGeoLocation Regex.IsMatch failed -- means no value.", "W");
				}
				// Altitude and accuracy are parsed here but never stored. Only latitude and
				// longitude reach the profile.
				App.BuildProfile.LocationLatitude = installLatitude;
				App.BuildProfile.LocationLongitude = installLongitude;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"InstallGeoLocation info: LocationLatitude = {installLatitude}, LocationLongitude = {installLongitude}.", "I");

				var response = await CustomCommands.Instance.CheckIfDuplicateExists(App.BuildProfile);
				Member member = null;
				bool saveAsNew = true;
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"CheckIfDuplicateExists: isSuccess = {response.IsSuccess}, probability = {response.ReturnInteger}.", "I");
				// A score of 90 or more from the duplicate check switches to search mode. Any
				// lower score always enrols a new member, even when a similar account exists.
				if (response.ReturnInteger >= 90)
				{
					// Get possible match
					App.BuildProfile.Id = -1; // Simple indication that this is search mode
					App.BuildProfile.Comments = response.ReturnString;

					member = await DbMembers.Instance.GetDuplicateMemberAsync(App.BuildProfile);

					if (member != null)
					{
						member.PreferredLanguage = App.BuildProfile.PreferredLanguage;
						member.IsInPublicContact = App.BuildProfile.IsInPublicContact;
					}

					// A match is restored only when it has no host (HostMemberId 0) and its ID
					// starts with "9". Any other match is left alone, and saveAsNew stays true, so
					// a fresh ID is issued.
					if (member != null && member.HostMemberId == 0)
					{
						// Safter to just update the entry
						if (member.MemberId.ToString().StartsWith("9"))
						{
							saveAsNew = false;
							// The local copy of the restored member is deleted first. The row
							// saved after a successful cloud save then replaces it instead of
							// sitting beside it.
							await DbLocalAddedMembers.Instance.DeleteItemByMemberIdAsync(member.MemberId);
							if (App.IsLogEnabled)
								AppFile.SaveLogText("EnrolUser", $"Restoring existing member {member.MemberId}.", "I");

							// Remind user of earlier account
							await DisplayAlert(AppStrings.AppName, "User account with same details was found and that will be restored.", AppStrings.OK);

							App.BuildProfile.MemberId = member.MemberId;
						}
					}
					App.BuildProfile.Comments = string.Empty;
				}
				try
				{
					if (saveAsNew)
					{
						// Test and debugger runs draw IDs from a separate sequence key. This keeps
						// trial enrolments out of the live member numbering.
						var seqKeyName = (isTestWebsite || System.Diagnostics.Debugger.IsAttached) ? "ths-tst-members" : "ths-members";
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"UniqueIdGenerator call with seqKeyName = {seqKeyName}.", "I");
						App.BuildProfile.MemberId = UniqueIdGenerator.Instance.NextId(seqKeyName);
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"Enrolling new member with ID {App.BuildProfile.MemberId}; seqKeyName = {seqKeyName}.", "I");
						// The enrolment time is stored in UTC as text, with three spaces between
						// date and time. Other code may parse this layout.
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
						// One day is added to DateTime.MinValue as a "never reported" marker. A
						// store that cannot hold MinValue itself can still keep this value.
						App.BuildProfile.LastSymptomReportAt = DateTime.MinValue.AddDays(1);
						App.BuildProfile.CreatedAt = timeOfAccountCreation;
						App.BuildProfile.UpdatedAt = timeOfAccountCreation;
						App.BuildProfile.OrganizationId = 0;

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
					// If saveAsNew is false, member is the restored record from
					// GetDuplicateMemberAsync. In that case only PreferredLanguage and
					// IsInPublicContact were changed above, and saveAsNew tells SaveMemberAsync
					// not to insert.
					var isOk = await DbMembers.Instance.SaveMemberAsync(member, saveAsNew);

					if (isOk)
					{
						if (App.IsLogEnabled)
							AppFile.SaveLogText("EnrolUser", $"Saving member {member.MemberId} to Cloud database succeeded.", "I");
						RegistrationStatusLabel.Text = AppStrings.RegistrationSuccessful;
						RegistrationStatusLabel.TextColor = Color.Green;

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
							PermissionFlags = AppSettings.IsOrganizationEntity ? 1024L : 0L,
							IsMemberActive = member.IsMemberActive,
							AppVersion = App.VersionString,
							DeviceInfo = member.DeviceInfo,
							LastSymptomReportAt = member.LastSymptomReportAt ?? DateTime.MinValue.AddDays(1),
							CreatedAt = member.CreatedAt,
							UpdatedAt = timeOfAccountCreation,
						};

						// ActiveProfile now points to the enrolled person. Later screens and
						// diagnostics read the name and ID from it.
						App.ActiveProfile = addedMember;

						if(AppSettings.IsOrganizationEntity)
						{
							AppSettings.CurrentHealthCenterId = App.BuildProfile.HealthCenterId;
						}


						var rowsUpdated = await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
						RegistrationStatusMoreLabel.Text = string.Format(AppStrings.RegistrationSuccessfulMore, App.BuildProfile.MemberId);
						if (rowsUpdated < 1 && System.Diagnostics.Debugger.IsAttached)
						{
							LocalDbStatusLabel.Text= "There is an issue with a local database!";
						}

						// A HostMemberId of 0 means this is the first person enrolled on the
						// device. That person becomes the host, install-time settings are stored,
						// and the symptom checklist is downloaded.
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

							// A failed download only shows a message. Enrolment still counts as
							// complete below, so the checklist must be fetched again elsewhere.
							if (!await ClinicalSymptoms.GetSymptoms(AppSettings.SelectedAilmentCode))
							{
								SymptomDataDownloadFailStatusLabel.Text = AppStrings.FailedMedicalDownload;
								SymptomDataDownloadFailStatusMoreLabel.Text = AppStrings.FailedMedicalDownloadMore;
							}
							await Task.Delay(500);
						}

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
						ProfileToolBarItem.Text = "?????";
					}

					//Saving success and proceeding to this page is based on the assumption that saving occurs without problems
					string category = App.BuildProfile.MemberId == AppSettings.HostMemberId ? "Member" : "AddedMember";
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"About to attempting to log action to SystemLog in Cloud database.", "I");
					var logTime = DateTime.Now;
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
					// The system log is written even after a failed cloud save, with
					// IsFailedAction set. This call reuses isOk, so the save result is no longer
					// available after this point.
					isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(systemLog);
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"SystemLog -- isOK result: {isOk}.", "I");

				}
				catch (Exception ex)
				{
					if (App.IsLogEnabled)
						AppFile.SaveLogText("EnrolUser", $"SystemLog failed: Exception message = {ex.Message}.", "I");
				}
				if (App.IsLogEnabled)
					AppFile.SaveLogText("EnrolUser", $"End of RegisterUser() method. If this is repeated the method is looping!", "I");
			}

			// These always run after the scope ends, whether the save succeeded, failed, or threw
			// an exception.
			ButtonEnrolCancel.IsVisible = false;
			BusyIndicatorEnrolPanel.IsVisible = false;
			await RunProgressiveUserInterface();
		}
	}
}
