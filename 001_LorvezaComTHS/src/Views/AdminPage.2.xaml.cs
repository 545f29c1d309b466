using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Settings;
using static Lorveza.Com.THS.Settings.Preference.PreferenceItemsList.Convenience;
using Lorveza.Com.THS.Extensions;

namespace Lorveza.Com.THS.Views
{
	public partial class AdminPage : TabbedPage
	{
		//
		// Database Update/Initialise Methods
		private async Task RestoreDatabaseTable(bool isMemberTable = false)
		{
			var fileResult = await FilePicker.PickAsync();
			if (fileResult == null)
			{
				return;
			}

			string tableName = string.Empty;
			if (isMemberTable)
			{
				// A Member restore ignores the file name, so any picked file is read as Member
				// rows.
				tableName = "Member";
			}
			else
			{
				// The table name is expected before the first underscore in the file name.
				if (!fileResult.FileName.Contains("_"))
				{
					await DisplayAlert(AppStrings.AppName, "Cannot tell Table Name from the file.\nDelimiter '_' is expected in the file name.", AppStrings.OK);
					return;
				}

				// The table name is the text before the first underscore, so
				// "HealthCenter_backup.json" restores into "HealthCenter". The switch below
				// matches it case-sensitively.
				tableName = fileResult.FileName.Split('_')[0];
			}

			string jsonStr;

			using (var stream = await fileResult.OpenReadAsync())
			{
				byte[] bytes = new Byte[stream.Length];
				await stream.ReadAsync(bytes, 0, (int)stream.Length);
				jsonStr = Encoding.UTF8.GetString(bytes);
			}

			// The admin confirms only after the file has been read, and before any parsing or
			// writing. Cancelling here leaves the database untouched.
			if (!await DisplayAlert(AppStrings.AppName, "This action will modify the remote database and only intended to initialise new database table.\n\nAre you sure to proceed?", AppStrings.OK, AppStrings.Cancel))
			{
				return;
			}

			int itemsCount = 0;
			List<ActivationCode> lstActivationCode = null;
			List<AilmentCode> lstAilmentCode = null;
			List<AssessmentNote> lstAssessmentNote = null;
			List<ClinicalSymptom> lstClinicalSymptom = null;
			List<EventLog> lstEventLog = null;
			List<HealthCenter> lstHealthCenter = null;
			List<Member> lstMember = null;
			List<Message> lstMessage = null;
			List<ReportedSymptom> lstReportedSymptom = null;
			List<SystemLog> lstSystemLog = null;
			List<WinLicense> lstWinLicense = null;

			switch (tableName)
			{
				case "ActivationCode":
					lstActivationCode = JsonConvert.DeserializeObject<List<ActivationCode>>(jsonStr);
					// A null result and an empty list are both rejected the same way, so an empty
					// JSON array never reaches the save loop.
					if (lstActivationCode == null || lstActivationCode.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstActivationCode.Count;
					break;
				case "AilmentCode":
					lstAilmentCode = JsonConvert.DeserializeObject<List<AilmentCode>>(jsonStr);
					if (lstAilmentCode == null || lstAilmentCode.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstAilmentCode.Count;
					break;
				case "AssessmentNote":
					lstAssessmentNote = JsonConvert.DeserializeObject<List<AssessmentNote>>(jsonStr);
					if (lstAssessmentNote == null || lstAssessmentNote.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstAssessmentNote.Count;
					break;
				case "ClinicalSymptom":
					lstClinicalSymptom = JsonConvert.DeserializeObject<List<ClinicalSymptom>>(jsonStr);
					if (lstClinicalSymptom == null || lstClinicalSymptom.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstClinicalSymptom.Count;
					break;
				case "EventLog":
					lstEventLog = JsonConvert.DeserializeObject<List<EventLog>>(jsonStr);
					if (lstEventLog == null || lstEventLog.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstEventLog.Count;
					break;
				case "HealthCenter":
					lstHealthCenter = JsonConvert.DeserializeObject<List<HealthCenter>>(jsonStr);
					if (lstHealthCenter == null || lstHealthCenter.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstHealthCenter.Count;
					break;
				case "Member":
					lstMember = JsonConvert.DeserializeObject<List<Member>>(jsonStr);
					if (lstMember == null || lstMember.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstMember.Count;
					break;
				case "Message":
					lstMessage = JsonConvert.DeserializeObject<List<Message>>(jsonStr);
					if (lstMessage == null || lstMessage.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstMessage.Count;
					break;
				case "ReportedSymptom":
					lstReportedSymptom = JsonConvert.DeserializeObject<List<ReportedSymptom>>(jsonStr);
					if (lstReportedSymptom == null || lstReportedSymptom.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstReportedSymptom.Count;
					break;
				case "SystemLog":
					lstSystemLog = JsonConvert.DeserializeObject<List<SystemLog>>(jsonStr);
					if (lstSystemLog == null || lstSystemLog.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstSystemLog.Count;
					break;
				case "WinLicense":
					lstWinLicense = JsonConvert.DeserializeObject<List<WinLicense>>(jsonStr);
					if (lstWinLicense == null || lstWinLicense.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstWinLicense.Count;
					break;
				// An unknown name stops here, so every branch of the insert chain below has a
				// non-null list.
				default:
					await DisplayAlert(AppStrings.AppName, string.Format("Table '{0}' is not in backend database.", tableName), AppStrings.OK);
					return;
			}

			// Member restores use the member tab's indicator and list. Every other table uses the
			// dump/restore panel.
			var busyIndicatorRunning = isMemberTable ? BusyIndicatorMember : BusyIndicatorDumpRestore;
			if (isMemberTable)
			{
				BusyIndicatorMemberPanel.IsVisible = true;
				MembersListView.IsVisible = false;
			}
			else
			{
				BusyIndicatorDumpRestorePanel.IsVisible = true;
				StatusMessagesGrid.IsVisible = false;
			}

			int insertCount = 0;
			// The panels are switched back inside the scope, before the result alert is shown.
			using (var iBusy = new ActivityIndicatorScope(busyIndicatorRunning, true, 1000))
			{
				if (tableName == "ActivationCode")
				{
					foreach (var o in lstActivationCode)
					{
						// Zeroing Id lets each row be saved as a new record instead of keeping the
						// Id from the backup. The same reset is applied to every table below.
						o.Id = 0;
						if (await DbActivationCodes.Instance.SaveActivationCodeAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "AilmentCode")
				{
					foreach (var o in lstAilmentCode)
					{
						o.Id = 0;
						if (await DbAilmentCodes.Instance.SaveAilmentCodeAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "AssessmentNote")
				{
					foreach (var o in lstAssessmentNote)
					{
						o.Id = 0;
						if (await DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "ClinicalSymptom")
				{
					foreach (var o in lstClinicalSymptom)
					{
						o.Id = 0;
						if (await DbClinicalSymptoms.Instance.SaveClinicalSymptomAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "EventLog")
				{
					foreach (var o in lstEventLog)
					{
						o.Id = 0;
						if (await DbEventLogs.Instance.SaveEventLogAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "HealthCenter")
				{
					foreach (var o in lstHealthCenter)
					{
						o.Id = 0;
						if (await DbHealthCenters.Instance.SaveHealthCenterAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Member")
				{
					foreach (var o in lstMember)
					{
						o.Id = 0;
						if (await DbMembers.Instance.SaveMemberAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Message")
				{
					foreach (var o in lstMessage)
					{
						o.Id = 0;
						if (await DbMessages.Instance.SaveMessageAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "ReportedSymptom")
				{
					foreach (var o in lstReportedSymptom)
					{
						o.Id = 0;
						if (await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "SystemLog")
				{
					foreach (var o in lstSystemLog)
					{
						o.Id = 0;
						if (await DbSystemLogs.Instance.SaveSystemLogAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "WinLicense")
				{
					foreach (var o in lstWinLicense)
					{
						o.Id = 0;
						if (await DbWinLicenses.Instance.SaveWinLicenseAsync(o, true))
						{
							insertCount++;
						}
					}
				}

				if (isMemberTable)
				{
					BusyIndicatorMemberPanel.IsVisible = false;
					MembersListView.IsVisible = true;
				}
				else
				{
					BusyIndicatorDumpRestorePanel.IsVisible = false;
					StatusMessagesGrid.IsVisible = true;
				}
			}

			// A row counts only when its save returns true. Any shortfall is reported as, for
			// example, "Updated 8 of 10 items", and the rows already saved stay saved.
			if (insertCount == itemsCount)
			{
				await DisplayAlert(AppStrings.AppName, string.Format("Successfully updated all {0} items.", insertCount), AppStrings.OK);
			}
			else
			{
				await DisplayAlert(AppStrings.AppName, string.Format("Some updates failed: Updated {0} of {1} items.", insertCount, itemsCount), AppStrings.OK);
			}

			if (isMemberTable)
			{
				// The member list is reloaded only after a Member restore, so the restored rows
				// become visible.
				await ShowMembers(null, true);
			}
		}

		//
		// Member Access Methods
		//
		private void MembersEditButton_Clicked(object sender, EventArgs e)
        {
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			// Button parameters are matched by suffix, so any parameter ending in "cancel" closes
			// the edit view.
			string action = btnObj.CommandParameter.ToString();
			if (action.EndsWith("cancel"))
			{
				MembersListHeaderGrid.IsVisible = true;
				MembersEditScrollView.IsVisible = false;
				return;
			}
		}

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var isActive = (BindingContext as Member).IsMemberActive;
        }

		//
		// Profile Switching based on Permission Methods
		//
		private async void Profile_Clicked(object sender, EventArgs e)
		{
			// Switch to a new profile user account in backgroud, which need a permission
			if (AppSettings.HasStartedAddingProfile)
			{
				// It is currently adding another profile.
				return;
			}

			await TestAndSwitchPerson();
		}

		private async Task TestAndSwitchPerson()
		{
			// This will check a collection of added members that has been made permissible for use by the initial/original member, which initial login details are stored in added members database table.
			var app = App.Instance;
			// The fetched list replaces the app-wide AddedProfileList before it is checked. A null
			// or empty list leaves the user on this page.
			var itemsProfile = await DbLocalAddedMembers.Instance.GetProfileItems();
			app.AddedProfileList = itemsProfile;
			if (App.Instance.AddedProfileList == null || App.Instance.AddedProfileList.Count == 0)
			{
				return;
			}

			// choose the correct navigation which is based on the app mode as appropriate
			if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
			{
				await Navigation.PushAsync(new ProfileSwitchPage());
			}
			else
			{
				await Shell.Current.GoToAsync("ProfileSwitchPage");
			}
		}

		//
		// Database Operations
		//
		private async void ClinicalInitButton_Clicked(object sender, EventArgs e)
		{
			CommandsGrid.IsVisible = false;
			BusyIndicatorCommandsPanel.IsVisible = true;
			using (var iBusy = new ActivityIndicatorScope(BusyIndicatorCommands, true, 1000))
			{
				// Both upload results are written to settings, so the flags show whether each
				// upload succeeded even if the other one failed.
				AppSettings.IsHealthCentersUploaded = await Utils.UploadHealthCenters();
				AppSettings.IsSymptomsDataUploaded = await ClinicalSymptoms.Init(false, 100);
				// This holds the busy panel for one more second after the uploads finish.
				await Task.Delay(1000);
			}
			BusyIndicatorCommandsPanel.IsVisible = false;
			CommandsGrid.IsVisible = true;
			await DisplayAlert(AppStrings.AppName, "Clinical database initialisation is done.", AppStrings.OK);
		}

		//
		// Process Support Request Methods
		//
		private async void SupportRequestButton_Clicked(object sender, EventArgs e)
		{
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			// "refresh" only reloads the list. Any other parameter goes to deletion, where only
			// "deleteAll" removes anything.
			string action = btnObj.CommandParameter.ToString();
			if (action == "refresh")
			{
				await ShowSupportRequests();
			}
			else
			{
				// Clean up Support Messages
				await DeleteSupportMessages(action == "deleteAll");
			}
		}

		private async Task DeleteSupportMessages(bool deleteAll)
		{
			var items = await DbMessages.Instance.GetAllSupportRequestsAsync();
			// When deleteAll is false, nothing is deleted and the list is only reloaded.
			if (deleteAll)
			{
				// Delete all support requests.
				foreach (var o in items)
				{
					await DbMessages.Instance.DeleteMessageAsync(o);
				}
			}

			await ShowSupportRequests();
		}

		private async void ContextCommadSupportRequestItems(MenuItem menuObj)
		{
			var obj = menuObj.CommandParameter as AdminPageViewModel.SupportRequestViewModel;
			if (obj == null)
			{
				return;
			}
			// Menu items are matched by the start of their Text, so the text has to begin with
			// "action" or "delete".
			if (menuObj.Text.StartsWith("action"))
			{
				await ActionSupportRequest(obj.MessageObject);
			}
			else if (menuObj.Text.StartsWith("delete"))
			{
				await DbMessages.Instance.DeleteMessageAsync(obj.MessageObject);
				await ShowSupportRequests();
			}
		}

		//
		// Maintenance Methods
		//
		private async void TidyUpSystemButton_Clicked(object sender, EventArgs e)
		{
			var keyedMembers = await DbMembers.Instance.GetKeyedMembersAsync();
			var symptomItems = await DbReportedSymptoms.Instance.GetReportedSymptomsAsync();
			// ToDictionary throws on a repeated key, so every AssessmentGuid must be unique.
			// Lookups by AssessmentLinkGuid then run in constant time.
			var assessedItems = (from k in await DbAssessmentNotes.Instance.GetAssessmentNotesAsync() select k).ToDictionary(k => k.AssessmentGuid, v => v);

			int deletedCount = 0;
			// Reports are checked newest first. A report is removed when its AnonymizedId has no
			// keyed member, or when it is marked assessed but its AssessmentLinkGuid has no
			// matching note.
			foreach (var item in symptomItems.OrderByDescending(x => x.ReportedOn))
			{
				// keyedMembers is keyed by AnonymizedId, so membership is tested by key and not by
				// record.
				if (!keyedMembers.ContainsKey(item.AnonymizedId))
				{
					// Only deletions that return true are counted, so the summary reports the rows
					// actually removed.
					if (await DbReportedSymptoms.Instance.DeleteReportedSymptomAsync(item))
					{
						deletedCount++;
					}
				}

				if (item.IsAssessed)
				{
					// check if AssessmentLinkGuid is in Assessment table.
					if (!assessedItems.ContainsKey(item.AssessmentLinkGuid))
					{
						if (await DbReportedSymptoms.Instance.DeleteReportedSymptomAsync(item))
						{
							deletedCount++;
						}
					}
				}

			}

			if (deletedCount > 0)
			{
				await DisplayAlert(AppStrings.AppName, string.Format("{0} stray item(s) found and deleted.", deletedCount), AppStrings.OK);
			}
			else
			{
				await DisplayAlert(AppStrings.AppName, "No issues were found.", AppStrings.OK);
			}
		}

		//
		// Admin Page Label Command Handling
		//
		private async void LicenseRefreshButton_Clicked(object sender, EventArgs e)
		{
			// Update License Database items
			await ViewModel.RefreshLicenseItems();
		}

		private async void AppLogsListButton_Clicked(object sender, EventArgs e)
		{
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			string action = btnObj.CommandParameter.ToString();
			// Parameters are matched by suffix: "refresh", "clear" or "back".
			if (action.EndsWith("refresh"))
			{
				await ShowAppLogs();
			}
			else if (action.EndsWith("clear"))
			{
				// Remove the log file and create a new one
				AppFile.SaveLogText("AppLogsClear", "App logs cleared by deleting.", "I", true);
				await ShowAppLogs();
			}
			else if (action.EndsWith("back"))
			{
				// Return back to previous (admin) page.
				await Navigation.PopAsync();
			}
		}

		private async Task ShowAppLogs()
		{
			// Each log line is expected to hold four '|'-separated fields: date-time, tag,
			// description and severity.
			var logLines = AppFile.ReadLogLinesAsync();
			List <LocalAppLog> lstLocalAppLogs = new List<LocalAppLog>();

			if (AppSettings.IsLogDisplayDescending)
			{
				// In descending mode the lines are reversed, so the last line written is shown
				// first.
				foreach (var item in logLines.Reverse<string>())
				{
					var parts = item.Splits("|");
					// Lines that do not split into exactly four parts are skipped rather than
					// shown partly filled.
					if (parts.Length == 4)
					{
						lstLocalAppLogs.Add(new LocalAppLog { LogDateTime = parts[0], 
							LogTagName = parts[1], LogDescription = parts[2], LogSeverity = parts[3]});
					}
				}
			}
			else
            {
				foreach (var item in logLines)
				{
					var parts = item.Splits("|");
					if (parts.Length == 4)
					{
						lstLocalAppLogs.Add(new LocalAppLog
						{
							LogDateTime = parts[0],
							LogTagName = parts[1],
							LogDescription = parts[2],
							LogSeverity = parts[3]
						});
					}
				}
			}
			// The list is replaced on every load and not merged with earlier results.
			ThsListViewAppLogs.ItemsSource = lstLocalAppLogs;
		}

        private void LogDisplayReverse_CheckChanged(object sender, CheckedChangedEventArgs e)
        {
			// The new order is only stored here and applies on the next log load.
			AppSettings.IsLogDisplayDescending = e.Value;
        }

        //
        // Support Request Support Methods
        //
        private async Task ShowSupportRequests()
		{
			// Start...
			SupportRequestListView.IsVisible = false;
			// The list and the delete buttons stay hidden while the fetch runs, so a delete cannot
			// act on a stale list.
			BusyIndicatorSupportRequestPanel.IsVisible = true;
			DeleteSelectedSupportRequestsButton.IsVisible = false;
			DeleteAllSupportRequestsButton.IsVisible = false;
			using (var iBusy = new ActivityIndicatorScope(BusyIndicatorSupportRequest, true, 1000))
			{
				SupportRequestLabel.Text = "Please wait while checking for posted Support Requests ...";
				var messages = await DbMessages.Instance.GetAllSupportRequestsAsync();

				// The collection is recreated on each refresh, and the ItemsSource is rebound once
				// loading ends.
				ViewModel.AccessPermissionCollection = new ObservableCollection<AdminPageViewModel.SupportRequestViewModel>();
				memberListing = new List<AdminPageViewModel>();

				await Task.Delay(1000);
				// A null result is reported as a possible network problem. An empty list is not
				// treated this way and simply shows zero items.
				if (messages == null)
				{
					await DisplayAlert(AppStrings.AppName, "No data items found.\n\nThis could be due to network connection problem.", AppStrings.OK);
				}
				else
				{
					// Requests are listed newest first by CreatedAt.
					foreach (var o in messages.OrderByDescending(x => x.CreatedAt))
					{
						ViewModel.AccessPermissionCollection.Add(new AdminPageViewModel.SupportRequestViewModel
						{
							MessageObject = o,
							SupportRequestType = string.Format("{0} - {1}", o.MessageType, o.MessageSubject),
							SupportRequestInfo = o.MessageBody,
							MemberIdFrom = o.MemberIdFrom,
							DateTimeRequestPosted = o.CreatedAt,
							RequestedHealthCenterId = o.HealthCenterId,
							HealthCenter = o.MessageCmdExtraStr,
							SupportRequestFrom = o.MessageFrom,
							AppVersionString = o.MessageTag,
							DeviceId = o.MessageCmdParamStr
						});
					}

					SupportRequestLabel.Text = string.Format("List of Support Request [{0} items]", messages.Count);

					// Removing the handler before adding it keeps exactly one ItemTapped
					// subscription, however many times the list is refreshed.
					SupportRequestListView.ItemTapped -= SupportRequestListView_ItemTapped;
					SupportRequestListView.ItemTapped += SupportRequestListView_ItemTapped;

				}

				// Stop...
				BusyIndicatorSupportRequestPanel.IsVisible = false;
				SupportRequestListView.ItemsSource = ViewModel.AccessPermissionCollection;
				SupportRequestListView.IsVisible = true;
				// Both delete buttons appear only when at least one request is listed.
				DeleteSelectedSupportRequestsButton.IsVisible = ViewModel.AccessPermissionCollection.Count > 0;
				DeleteAllSupportRequestsButton.IsVisible = ViewModel.AccessPermissionCollection.Count > 0;
			}
		}

	}
}
