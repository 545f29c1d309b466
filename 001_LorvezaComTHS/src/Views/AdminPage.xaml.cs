using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppStrings = Lorveza.Com.THS.Strings.AppStrings;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;

namespace Lorveza.Com.THS.Views {
    public partial class AdminPage : TabbedPage {

        async void PostMessageButton_Clicked (object sender, EventArgs e) {
            var messageTo = MemberIdTo.Text?.Trim ();
            var memberIdTo = 0;
            string messageType = "Broadcast Message";

            if (!string.IsNullOrEmpty (messageTo)) {
                // Only exactly nine digits count as a member id, e.g. "301234567"; anything else,
                // including spaces inside, is rejected before any lookup.
                if (Regex.IsMatch (messageTo, @"^\d{9}$")) {
                    memberIdTo = Convert.ToInt32 (messageTo);
                    // Nine-digit values below 300,000,000 are refused before the existence lookup
                    // is made.
                    if (memberIdTo < 300_000_000) {
                        await DisplayAlert (AppStrings.AppName, $"MemberId {messageTo} is not valid.",
                            AppStrings.OK);
                        return;
                    }
                    // check if memberId number exists
                    bool isMemberIdExist = await CustomCommands.Instance.MemberIdExistsAsync (memberIdTo);
                    if (!isMemberIdExist) {
                        await DisplayAlert (AppStrings.AppName, $"MemberId {memberIdTo} doesn't exist.",
                            AppStrings.OK);
                        return;
                    }
                    // An empty recipient field leaves memberIdTo at 0, which the code below treats
                    // as a broadcast to everyone.
                    messageType = $"Private Message [{memberIdTo}]";
                } else {
                    await DisplayAlert (AppStrings.AppName, $"MemberId {messageTo} is not valid.",
                        AppStrings.OK);
                    return;
                }
            }
            var messageSubject = MessageSubject.Text?.Trim ();
            if (string.IsNullOrEmpty (messageSubject)) {
                await DisplayAlert (AppStrings.AppName, "Please type in the Message Subject.", AppStrings.OK);
                MessageSubject.Text = string.Empty;
                return;
            }
            var messageBody = MessageBody.Text?.Trim ();
            if (string.IsNullOrEmpty (messageBody)) {
                await DisplayAlert (AppStrings.AppName, "Please type in the Message.", AppStrings.OK);
                MessageBody.Text = string.Empty;
                return;
            }
            // Nothing has been stored yet; cancelling here leaves the database untouched and
            // writes no log entry.
            bool isOk = await DisplayAlert (AppStrings.AppName, "Message will be posted as:  " + messageType + ".",
                AppStrings.OK, AppStrings.Cancel);
            if (! isOk) { return; }

            await PleaseWait.Start ("Posting a " + messageType, "", true);
            // Writes the trimmed text back so the form shows exactly what was posted.
            MessageSubject.Text = messageSubject;
            MessageBody.Text = messageBody;
            // One timestamp is shared by the message and its log entry, so CreatedAt matches in
            // both; the message expires 15 days after it, e.g. posted on the 1st, expires on the
            // 16th.
            var dateTimeNow = DateTime.Now;

            // MessageType carries 11 for a broadcast and the recipient's member id for a private
            // message, so the two ranges stay apart: real ids are at least 300,000,000.
            Message message = new Message {
                MessageFrom = "System Admin",
                MessageType = memberIdTo == 0 ? 11 : memberIdTo,
                MessageGuid = Guid.NewGuid ().ToString (),
                MessageTag = App.VersionString,
                CreatedAt = dateTimeNow,
                ExpiresAt = dateTimeNow.AddDays (15),
                MessageLang = "en",
                MessageSubject = messageSubject,
                MessageBody = messageBody,
                MemberIdTo = memberIdTo,
            };
            isOk = await DbMessages.Instance.SaveMessageAsync (message, true);
            await PleaseWait.Finish ();
            // The same texts are shown for private messages as for broadcasts.
            if (isOk) {
                await DisplayAlert (AppStrings.AppName, "Broadcast Message has been posted.", AppStrings.OK);
            } else {
                await DisplayAlert (AppStrings.AppName, "Broadcast Message posting has failed. Please try in a while.", AppStrings.OK);
            }

            // save a log
            SystemLog systemLog = new SystemLog {
                LogCreatorId = App.ActiveProfile.MemberId,
                IsFailedAction = !isOk,
                CreatedAt = dateTimeNow,
                UpdatedAt = dateTimeNow,
                EntryName = memberIdTo == 0 ? "MessageGeneralBroadcast" : $"{"MessagePostingUnicast"} {memberIdTo}",
                LogEntry = $"Posted a {messageType} with Subject line '{messageSubject}'.",
            };
            // The log is written whether posting succeeded or not; a failed posting is recorded
            // with IsFailedAction set.
            isOk = await DbSystemLogs.Instance.SaveSystemLogAsync (systemLog, true);
        }

        // ------

        ListViewCheckBox CheckBoxSelection {
            get;
            set;
        } = new ListViewCheckBox ();

        public AdminPage () {
            InitializeComponent ();

            // restore last visited tab
            CurrentPage = Children[AppSettings.LastAdminPageSelectedIndex];
            // prepare database table names
            tableNameList = new List<string> {
                "ActivationCode",
                "AilmentCode",
                "AssessmentNote",
                "ClinicalSymptom",
                "EventLog",
                "HealthCenter",
                "Medicine",
                "Member",
                "Message",
                "Prescription",
                "ReportedSymptom",
                "SystemLog",
                "Vaccination",
                "WinLicense",
            };
        }

        protected override async void OnAppearing () {
            base.OnAppearing ();
        }

        protected override void OnDisappearing () {
            base.OnDisappearing ();
        }

        /// <summary>
        /// Maps the visible tab's title to the index restored on the next visit. Checks run in this
        /// order and the first match wins, so a title matching two rules takes the earlier index;
        /// any unmatched title falls through to the Message tab, index 6.
        /// </summary>
        void TabbedPage_Appearing (object sender, EventArgs e) {
            if (sender is ContentPage cp) {
                CheckBoxSelection.IsSelected = false;
                if (cp.Title.StartsWith ("Member")) {
                    AppSettings.LastAdminPageSelectedIndex = 0;
                    return;
                }
                if (cp.Title.Contains ("Tables")) {
                    AppSettings.LastAdminPageSelectedIndex = 1;
                    return;
                }
                if (cp.Title.Contains ("Commands")) {
                    AppSettings.LastAdminPageSelectedIndex = 2;
                    return;
                }
                if (cp.Title.StartsWith ("Support")) {
                    AppSettings.LastAdminPageSelectedIndex = 3;
                    return;
                }
                if (cp.Title.Contains ("License")) {
                    AppSettings.LastAdminPageSelectedIndex = 4;
                    return;
                }
                if (cp.Title.EndsWith ("Logs")) {
                    AppSettings.LastAdminPageSelectedIndex = 5;
                    return;
                }
                // Message page:
                AppSettings.LastAdminPageSelectedIndex = 6;
            }
        }

        async void DumpRestoreTablesButton_Clicked (object sender, EventArgs e) {

            // The same handler serves dump and restore; the button's CommandParameter picks which.
            if (!(sender is Button btn)) { return; }

            if (btn.CommandParameter.ToString () == "restore") {
                await RestoreDatabaseTable (false);
                return;
            }

            // Stamp shared by every file of one dump run, so the fourteen files from one press
            // sort and group together, e.g. "Member_240115-093012-47.json"; "ff" adds hundredths
            // of a second so two runs in the same second still get distinct names.
            string dateTimeNow = DateTime.Now.ToString ("yyMMdd-HHmmss-ff");
            // Every table starts with an empty status string; each pass of the loop below
            // overwrites its own entry exactly once, and the display loop reads them back by the
            // same keys.
            var tableNamesDic = tableNameList.ToDictionary (k => k, v => ""); // { {"table", "msg"}, }

            BusyIndicatorDumpRestorePanel.IsVisible = true;
            StatusMessagesGrid.IsVisible = false;
            string fileName = string.Empty;
            string jsonString = string.Empty;
            bool isTableEmpty = false;
            int errorCount = 0;
            int entryCount = 0;

            // dump tables one by one
            using (new ActivityIndicatorScope (BusyIndicatorDumpRestore, show: true, delayTime: 1000)) {
                // Tables are read sequentially, one awaited query at a time, so a failing table
                // only affects its own status line and the rest of the dump carries on.
                foreach (string tableName in tableNameList) {
                    fileName = tableName + "_" + dateTimeNow + ".json";
                    // Reset per table; without it a table whose query returned null would inherit
                    // the previous table's JSON and be written out under its own file name.
                    jsonString = string.Empty;
                    entryCount = 0;

                    switch (tableName) {
                        case "ActivationCode": {
                            var listDbTable = await DbActivationCodes.Instance.GetActivationCodesAsync ();
                            if (listDbTable == null) { errorCount++; }
                            // Empty means a real list with zero rows; a null list is not empty, so
                            // it falls through to the error message below rather than "is empty".
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "AilmentCode": {
                            var listDbTable = await DbAilmentCodes.Instance.GetAilmentCodesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "AssessmentNote": {
                            var listDbTable = await DbAssessmentNotes.Instance.GetAssessmentNotesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "ClinicalSymptom": {
                            var listDbTable = await DbClinicalSymptoms.Instance.GetClinicalSymptomsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "EventLog": {
                            var listDbTable = await DbEventLogs.Instance.GetEventLogsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "HealthCenter": {
                            var listDbTable = await DbHealthCenters.Instance.GetHealthCentersAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Medicine": {
                            var listDbTable = await DbMedicines.Instance.GetMedicinesAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Member": {
                            var listDbTable = await DbMembers.Instance.GetMembersAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Message": {
                            var listDbTable = await DbMessages.Instance.GetMessagesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Prescription": {
                            var listDbTable = await DbPrescriptions.Instance.GetPrescriptionsAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "ReportedSymptom": {
                            var listDbTable = await DbReportedSymptoms.Instance.GetReportedSymptomsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "SystemLog": {
                            var listDbTable = await DbSystemLogs.Instance.GetSystemLogsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Vaccination": {
                            var listDbTable = await DbVaccinations.Instance.GetVaccinationsAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "WinLicense": {
                            var listDbTable = await DbWinLicenses.Instance.GetWinLicensesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            // Same outcome as the other cases: entryCount stays 0 when the list is
                            // null, and the status falls to the error branch.
                            if (listDbTable != null) { entryCount = listDbTable.Count; }
                            break;
                        }
                    }
                    // A file is written only when there was at least one row; empty tables and
                    // failed reads produce no file at all.
                    if (! string.IsNullOrEmpty (jsonString)) {
                        await AppFile.SaveTextAsync (jsonString, fileName);
                        tableNamesDic[tableName] = $"{tableName} Table [{entryCount} entries] successfully saved to {fileName}";
                    }
                    else {
                        // isTableEmpty is reassigned in every case before this point, so it always
                        // reflects the current table, never an earlier one.
                        if (isTableEmpty) {
                            tableNamesDic[tableName] = $"{tableName} Table is empty.";
                        }
                        else {
                            tableNamesDic[tableName] = $"{tableName} Table: an error was encountered.";
                        }
                    }
                }
                // display
                foreach (string tableName in tableNameList) {
                    switch (tableName) {
                        case "ActivationCode": ActivationCodeLabel.Text = tableNamesDic[tableName]; break;
                        case "AilmentCode": AilmentCodeLabel.Text = tableNamesDic[tableName]; break;
                        case "AssessmentNote": AssessmentNoteLabel.Text = tableNamesDic[tableName]; break;
                        case "ClinicalSymptom": ClinicalSymptomLabel.Text = tableNamesDic[tableName]; break;
                        case "EventLog": EventLogLabel.Text = tableNamesDic[tableName]; break;
                        case "HealthCenter": HealthCenterLabel.Text = tableNamesDic[tableName]; break;
                        case "Medicine": MedicineLabel.Text = tableNamesDic[tableName]; break;
                        case "Member": MemberLabel.Text = tableNamesDic[tableName]; break;
                        case "Message": MessageLabel.Text = tableNamesDic[tableName]; break;
                        case "Prescription": PrescriptionLabel.Text = tableNamesDic[tableName]; break;
                        case "ReportedSymptom": ReportedSymptomLabel.Text = tableNamesDic[tableName]; break;
                        case "SystemLog": SystemLogLabel.Text = tableNamesDic[tableName]; break;
                        case "Vaccination": VaccinationLabel.Text = tableNamesDic[tableName]; break;
                        case "WinLicense": WinLicenseLabel.Text = tableNamesDic[tableName]; break;
                    }
                }
            }

            // Restored only after every table has been dumped and every label filled.
            BusyIndicatorDumpRestorePanel.IsVisible = false;
            StatusMessagesGrid.IsVisible = true;
        }

        // --------------

        async Task ShowMembers (Member listItem = null, bool showActivityIndicator = true) {
            MembersListView.IsVisible = false;
            BusyIndicatorMemberPanel.IsVisible = true;

            using (new ActivityIndicatorScope (BusyIndicatorMember, showActivityIndicator, delayTime: 1000)) {
                if (listItem != null) {
                    ThsMemberLabel.Text = "Please wait while updating Members list ...";
                    await DbMembers.Instance.DeleteMemberAsync (listItem);
                }
                else if (showActivityIndicator) {
                    ThsMemberLabel.Text = "Please wait while checking for Members list ...";
                }
                var members = await DbMembers.Instance.GetMembersAsync ();
                memberListing = new List<AdminPageViewModel> ();
                ViewModel.MembersCollection = new ObservableCollection<AdminPageViewModel.MembersViewModel> ();
                // Runs on every load, so the list always takes at least a second to appear.
                await Task.Delay (1000);    // let user see the highlight on Member tab for a while
                // Null is taken to mean the database could not be reached, as distinct from an
                // empty table.
                if (members == null) {
                    await DisplayAlert (AppStrings.AppName, $"There seem to be no network connection.{"\n"}{"\n"}No data items found.", AppStrings.OK);
                }
                else if (members.Count == 0) {
                    ThsMemberLabel.Text = "There are no entries in Members list.";
                    await DisplayAlert (AppStrings.AppName, "There are no entries in Members list.", AppStrings.OK);
                }
                else {
                    // Newest enrolments appear first.
                    foreach (var item in members.OrderByDescending (m => m.EnrolledDateTime)) {
                        ViewModel.MembersCollection.Add (new AdminPageViewModel.MembersViewModel {
                            MemberObject = item,
                            EnrolledDateTime = item.EnrolledDateTime,
                            UserName = item.UserName,
                            MemberId = item.MemberId,
                            Email = item.Email,
                            TelNumber = item.TelNumber,
                            FullName = $"{item.FirstName} {item.SecondName} {item.LastName}",
                            Gender = item.Gender == 0 ? "F" : "M",
                            IsMemberActive = item.IsMemberActive,
                            Address = $"{item.CityOrTown} {item.District} {item.Region}",
                        });
                    }
                    ThsMemberLabel.Text = $"List of Members [{members.Count} members]";
                    // Removing before adding keeps exactly one subscription, so repeated reloads
                    // do not fire the tap handler several times per tap.
                    MembersListView.ItemTapped -= MembersListView_ItemTapped;
                    MembersListView.ItemTapped += MembersListView_ItemTapped;
                }
                MembersListView.ItemsSource = ViewModel.MembersCollection;
                BusyIndicatorMemberPanel.IsVisible = false;
                MembersListView.IsVisible = true;
            }
        }

        void ContextMenu_Clicked (object sender, EventArgs e) {
            if (! (sender is MenuItem menu)) return;

            if (menu.CommandParameter.ToString () == "Member") {
                ContextCommadMemberItems (menu);
            }
            else {
                ContextCommadSupportRequestItems (menu);
            }
        }

        async void ContextCommadMemberItems (MenuItem menuObj) {
            var contextCommadObject = menuObj.CommandParameter;
            if (!(contextCommadObject is AdminPageViewModel.MembersViewModel memberItem)) return;

            // Dispatch depends on the menu item's visible Text prefix, so renaming a menu item in
            // XAML changes which action runs.
            if (menuObj.Text.StartsWith ("location")) {
                await ShowMemberLocation (memberItem.MemberObject);
            }
            else if (menuObj.Text.StartsWith ("edit")) {
                await EditMemberDetails (memberItem.MemberObject);
            }
            else if (menuObj.Text.StartsWith ("delete")) {
                bool isOk = await DisplayAlert (AppStrings.AppName, "Are you sure to delete a Member?",
                    AppStrings.OK, AppStrings.Cancel);
                if (!isOk) return;
                await DbMembers.Instance.DeleteMemberAsync (memberItem.MemberObject);
                await ShowMembers ();
            }
        }

        async Task ShowMemberLocation (Member member) {
            // A latitude of exactly 0 is read as "no location recorded".
            if (member.LocationLatitude == 0) {
                var dispName = member.FirstName + " " + member.SecondName + " " + member.LastName;
                await DisplayAlert ($"Location for {member.FirstName} {member.SecondName} {member.LastName}",
                    $"There is no location info for {dispName}. " +
                    $"This is possible if the user has denied Location permission for the App.", AppStrings.OK);
                return;
            }
            await Utils.ShowOnMap (member.LocationLatitude, member.LocationLongitude, member.FirstName + " " + member.SecondName);
        }

        async Task EditMemberDetails (Member member) {
            // This flag belongs to the Member object itself, not a copy, so the member is shown as
            // active in the list even if the edit is never saved.
            member.IsMemberActive = true;  // will make a Save button visible!
            // Binding the page to the member lets the edit fields show and change its properties
            // directly.
            BindingContext = member;
            MembersListHeaderGrid.IsVisible = false;
            MembersEditScrollView.IsVisible = true;
        }

        async void MembersListButton_Clicked (object sender, EventArgs e) {
            if (!(sender is Button btn)) return;

            var commandParam = btn.CommandParameter.ToString ();
            if (commandParam.StartsWith ("refresh")) {
                MembersListHeaderGrid.IsVisible = true;
                MembersEditScrollView.IsVisible = false;
                MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;
                await ShowMembers ();
                return;
            }
            // "refresh..." parameters are consumed above; others reach the member commands only
            // when they end in "member".
            if (commandParam.EndsWith ("member")) {
                ButtonCommadMemberItems (commandParam);
            }
        }

        async void ButtonCommadMemberItems (string commandParam) {
            if (commandParam.StartsWith ("delete")) {
                var membersForDeletion = new List<Member> ();
                foreach (var item in ViewModel.MembersCollection) {
                }
                // Nothing is deleted without both at least one selection and confirmation.
                if (membersForDeletion.Count > 0) {
                    bool isOk = await DisplayAlert (AppStrings.AppName, $"{membersForDeletion.Count} items(s) will be deleted and this step cannot be undone." +
                        "\n\nProceed to delete?", AppStrings.OK, AppStrings.Cancel);
                    if (!isOk) { return; }
                }
                else {
                    await DisplayAlert (AppStrings.AppName, "No item(s) selected!", AppStrings.OK);
                    return;
                }
                foreach (var item in membersForDeletion) {
                    await DbMembers.Instance.DeleteMemberAsync (item);
                }
                await ShowMembers ();
            }
            else if (commandParam.StartsWith ("save")) {
                // UTC stamp here, whereas the full dump uses local time, so the two file name
                // series need not line up.
                var fileName = $"Member-{DateTime.UtcNow.ToString ("yyMMdd-HHmmss-ff")}.json";
                string msg = $"Successfully persisted to file {fileName}.";
                BusyIndicatorMemberPanel.IsVisible = true;
                MembersListView.IsVisible = false;
                using (new ActivityIndicatorScope (BusyIndicatorMember, show: true, delayTime: 1000)) {
                    try {
                        List<Member> listDbTable = await DbMembers.Instance.GetMembersAsync ();
                        // Early returns leave through the using scope, so the activity indicator
                        // is still disposed.
                        if (listDbTable == null) {
                            await DisplayAlert (AppStrings.AppName, "There seems to be no network connection.", AppStrings.OK);
                            return;
                        }
                        if (listDbTable.Count == 0) {
                            await DisplayAlert (AppStrings.AppName, "No items were returned from the database.", AppStrings.OK);
                            return;
                        }
                        await AppFile.SaveTextAsync (JsonConvert.SerializeObject (listDbTable), fileName);
                    }
                    catch (Exception exc) {
                        msg = "Failed to save: " + exc.Message;
                    }
                    BusyIndicatorMemberPanel.IsVisible = false;
                    MembersListView.IsVisible = true;
                    await DisplayAlert (AppStrings.AppName, msg, AppStrings.OK);
                }
            }
            else if (commandParam.StartsWith ("restore")) {
                await RestoreDatabaseTable (true);
            }
        }
    }
}
