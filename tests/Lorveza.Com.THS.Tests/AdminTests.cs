/*
 * Drives the app's admin page through the headless host, with one test per tab: messages, table
 * dump and restore, members, commands, support requests together with the license list, and logs.
 * Each test stores a tab index in the settings, navigates to the page, presses buttons found by
 * command parameter or text, and waits for the expected alert. It then checks the server's rows
 * through the Db classes or raw REST calls made with TestSetup.Server. Page state is read and set
 * inside HeadlessHost.Invoke, and async calls are awaited with HeadlessHost.Run. Other tests use
 * the same server and app-data folder, so each test makes uniquely named rows and deletes them at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class AdminTests
    {
        [Fact]
        public void MessageTabPostsAndRefusesBadRecipients()
        {
            // OpenAdmin stores index 6 as the last selected tab, so the page opens on the message
            // tab.
            var admin = OpenAdmin(6);
            // A fresh Guid in the subject lets Single find this test's message among every other
            // message on the shared server.
            var subject = "Notice " + Guid.NewGuid().ToString("N");
            // An empty recipient makes the post a broadcast.
            Post(admin, "", subject, "Clinics open on Saturday.", "has been posted");
            var broadcast = Messages().Single(m => m.MessageSubject == subject);
            // The tuple checks type, recipient and sender in a single assertion; a broadcast
            // carries recipient 0.
            Assert.Equal((11, 0, "System Admin"), (broadcast.MessageType, broadcast.MemberIdTo, broadcast.MessageFrom));
            Assert.Contains(Logs(), l => l.EntryName == "MessageGeneralBroadcast" && l.LogEntry.Contains(subject) && !l.IsFailedAction);

            var owner = TestSetup.Owner.MemberId;
            // A post addressed to the owner is expected to carry the owner's member id in
            // MessageType, as the next assertion checks.
            Post(admin, owner.ToString(), subject + "p", "Your result is ready.", "has been posted");
            Assert.Equal(owner, Messages().Single(m => m.MessageSubject == subject + "p").MessageType);
            Assert.Contains(Logs(), l => l.EntryName == $"MessagePostingUnicast {owner}");

            // Refused before anything is posted: an unknown id, a malformed id, an empty body.
            Post(admin, "399999999", subject + "x", "body", "MemberId 399999999 doesn't exist.");
            // A nine-digit id that is absent and a five-digit id get different alerts, so both
            // refusal paths are covered.
            Post(admin, "12345", subject + "x", "body", "MemberId 12345 is not valid.");
            // A body of only a space counts as empty.
            Post(admin, "", subject + "x", " ", "Please type in the Message.");
            // All three refused posts share the suffix "x", so one check shows none of them
            // reached the server.
            Assert.DoesNotContain(Messages(), m => m.MessageSubject == subject + "x");
            // Other tests' timers would fetch them.
            foreach (var m in Messages().Where(m => m.MessageSubject.StartsWith(subject)))
                HeadlessHost.Run(() => DbMessages.Instance.DeleteMessageAsync(m));
        }

        [Fact]
        public void TablesTabDumpsAndRestoresEveryTable()
        {
            // Rows in the three tables the app itself never writes.
            HeadlessHost.Run(() => DbMedicines.Instance.SaveMedicineAsync(new Medicine(), true));
            HeadlessHost.Run(() => DbPrescriptions.Instance.SavePrescriptionAsync(new Prescription(), true));
            HeadlessHost.Run(() => DbVaccinations.Instance.SaveVaccinationAsync(new Vaccination(), true));
            // Index 1 is the tables tab.
            var admin = OpenAdmin(1);
            // Files written from a second before the click count as this dump's, which leaves out
            // older dumps in the same folder.
            var started = DateTime.Now.AddSeconds(-1);
            Click(admin, "dump");
            // Waits up to 30 seconds for the WinLicense label to get text, which the test takes as
            // the end of the dump.
            Assert.True(HeadlessHost.WaitFor(() => admin.Field<Label>("WinLicenseLabel").Text?.Length > 0, 30));
            Assert.Contains("successfully saved to Vaccination_", admin.Field<Label>("VaccinationLabel").Text);
            // Dump files are named table, underscore, then the rest, so "*_*.json" matches every
            // table including Member_.
            var files = Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, "*_*.json").Where(f => File.GetLastWriteTime(f) >= started).ToList();
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("Member_"));

            // Each file put back into its emptied table gives the same rows again (new ids). The
            // members keep theirs: their restore is the Members tab's.
            foreach (var file in files.Where(f => !Path.GetFileName(f).StartsWith("Member_")))
            {
                // The table name is the text before the first underscore, so "Vaccination_x.json"
                // gives "Vaccination".
                var table = Path.GetFileName(file).Split('_')[0];
                var before = Rows(table);
                foreach (var row in before) Delete(table, row);
                // The stub FilePicker dequeues this path, so the restore reads exactly this file.
                Xamarin.Essentials.Device.FilesToPick.Enqueue(file);
                Click(admin, "restore", $"Successfully updated all {before.Count} items.");
                // Restored rows get new ids, so each row is compared as its other properties
                // joined into a string, with both lists sorted.
                Assert.Equal(before.Select(WithoutId).OrderBy(s => s), Rows(table).Select(WithoutId).OrderBy(s => s));
            }
        }

        [Fact]
        public void MembersTabListsSelectsDeletesLocatesEditsSavesAndRestores()
        {
            var owner = TestSetup.Owner.MemberId;
            // Only Alemu has a nonzero latitude, so the map link checked below can only be his.
            var extra = new[] { NewMember("Alemu", 9.01), NewMember("Birtukan", 0), NewMember("Chala", 0) };
            var admin = OpenAdmin(0);
            var list = admin.Field<ListView>("MembersListView");
            Refresh(admin, list);
            var enrolled = Items<AdminPageViewModel.MembersViewModel>(list).Select(r => r.EnrolledDateTime);
            // The list must show the most recently enrolled members first.
            Assert.Equal(enrolled.OrderByDescending(d => d), enrolled);

            // Save all members to a file, as the later restore reads them; with no members returned the list comes back.
            TestSetup.Offline(DbMembers.Instance, () => Click(admin, "savemember", "No items were returned from the database."));
            // After the failed save, the list is visible again and the busy panel is hidden.
            Assert.True(HeadlessHost.Invoke(() => list.IsVisible && !admin.Field<StackLayout>("BusyIndicatorMemberPanel").IsVisible));
            Click(admin, "savemember", "Successfully persisted to file Member-");
            // The newest "Member-" file by write time is this save; the dump files use an
            // underscore instead of the hyphen.
            var saved = Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, "Member-*.json").OrderBy(File.GetLastWriteTime).Last();

            // Location and edit from a row's menu.
            Menu(list, extra[0], "location");
            // The stub Map records "map:lat,long?q=name", so the prefix "map:9.01," together with
            // the name identifies Alemu's row.
            Assert.True(HeadlessHost.WaitFor(() => Xamarin.Essentials.Device.Opened.Any(o => o.StartsWith("map:9.01,") && o.Contains("Alemu"))));
            Menu(list, extra[0], "edit");
            Assert.True(TestSetup.IsShown(admin, "MembersEditScrollView"));
            var panel = admin.Field<ScrollView>("MembersEditScrollView");
            // Finds an entry in the edit panel by its placeholder text.
            Entry Field(string placeholder) => panel.Find<Entry>(e => e.Placeholder == placeholder);
            Assert.Equal("Alemu", Field("First name").Text);
            // Cancel leaves the server's row as it was; Save sends the edited fields.
            HeadlessHost.Invoke(() => Field("First name").Text = "Aster");
            Click(admin, "editcancel");
            // Read from the server after the cancel: the first name is still Alemu.
            Assert.Equal("Alemu", HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(extra[0])).FirstName);
            Menu(list, extra[0], "edit");
            // Reopening the edit panel must show its Save button again.
            Assert.True(HeadlessHost.Invoke(() => panel.Find<Button>(b => "editsave".Equals(b.CommandParameter)).IsVisible));
            HeadlessHost.Invoke(() =>
            {
                Field("First name").Text = "Alemayehu";
                Field("Telephone").Text = "0922334455";
            });
            Click(admin, "editsave", "Member details have been saved.");
            var edited = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(extra[0]));
            Assert.Equal(("Alemayehu", "0922334455"), (edited.FirstName, edited.TelNumber));
            // A successful save hides the edit panel.
            Assert.False(TestSetup.IsShown(admin, "MembersEditScrollView"));
            // The edit leaves the other tabs bound to the page's view model (the License list).
            Assert.Same(admin.Field<AdminPageViewModel>("ViewModel").DataItems, HeadlessHost.Invoke(() => admin.Field<CollectionView>("LicenseItemsView").ItemsSource));

            // Delete one from its menu.
            Menu(list, extra[0], "delete");
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.MembersViewModel>(list).Any(r => r.MemberId == extra[0])));
            // The menu delete also removes the member from the server, not only from the list.
            Assert.Null(HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(extra[0])));

            // Row taps select; the header ticks only when all rows are; "select all" selects every row.
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            var image = admin.Field<Image>("MemberCheckBoxImage");
            // Only two rows are ticked, so the header image stays unselected.
            Assert.Equal("unselected.png", HeadlessHost.Invoke(() => ((FileImageSource)image.Source).File));
            HeadlessHost.Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Assert.All(Items<AdminPageViewModel.MembersViewModel>(list), r => Assert.True(r.IsSelected));
            // A second header tap comes before the two row taps, so that those rows are the
            // selection the delete acts on.
            HeadlessHost.Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            // The queued answer says yes to the confirmation the delete asks for.
            HeadlessHost.Answers.Enqueue(true);
            Click(admin, "deletemember");
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.MembersViewModel>(list).Any(r => extra.Contains(r.MemberId))));
            // The owner remains, so the delete removed only the selected rows and not every row.
            Assert.NotNull(HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner)));

            // Restore the three from the saved file.
            var back = JArray.Parse(File.ReadAllText(saved)).Where(m => extra.Contains((int)m["MemberId"]));
            var file = Path.Combine(Path.GetTempPath(), $"members-{Guid.NewGuid():N}.json");
            File.WriteAllText(file, new JArray(back).ToString());
            Xamarin.Essentials.Device.FilesToPick.Enqueue(file);
            Click(admin, "restoremember", "Successfully updated all 3 items.");
            // Waits until all three ids are in the refreshed list again.
            Assert.True(HeadlessHost.WaitFor(() => Items<AdminPageViewModel.MembersViewModel>(list).Count(r => extra.Contains(r.MemberId)) == 3));
            foreach (var id in extra)
                DeleteMember(id);
        }

        [Fact]
        public void CommandsTabInitialisesAndTidiesUp()
        {
            var owner = TestSetup.Owner.MemberId;
            var admin = OpenAdmin(2);
            // This button is found by its text; 120 seconds allows for the health center and
            // symptom uploads.
            Click(admin, "Initialise clinical database", "Clinical database initialisation is done.", 120);
            Assert.True(AppSettings.IsHealthCentersUploaded && AppSettings.IsSymptomsDataUploaded);
            Assert.NotEmpty(Rows("ClinicalSymptom"));

            // Reports marked assessed with no link at all (the app links every assessed report)
            // cannot be looked up by the tidy-up: other tests' seeded ones are removed first.
            foreach (var r in Rows("ReportedSymptom").Where(r => (bool)r["isAssessed"] && r["assessmentLinkGuid"]?.Type != Newtonsoft.Json.Linq.JTokenType.String))
                Delete("ReportedSymptom", r);
            // An assessment note with a fresh Guid, which one kept report links to.
            var note = Guid.NewGuid().ToString();
            HeadlessHost.Run(() => DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(new AssessmentNote { AssessmentGuid = note, SubjectId = owner }, true));
            // Each report stores its own Guid in Comments and returns it as a handle. This one
            // belongs to an id with no member.
            var goneMember = Report(399999998, false, null);
            // Assessed but linked to a Guid with no note, so it counts as stray.
            var noNote = Report(owner, true, Guid.NewGuid().ToString());
            // Kept: an assessed report whose link has a note, and an unassessed report with no
            // link.
            var kept = new[] { Report(owner, true, note), Report(owner, false, null) };

            // When the members cannot be fetched nothing is deleted.
            TestSetup.Offline(DbMembers.Instance, () => Click(admin, "Tidy up stray symptom reports", "No members were returned"));
            // With the members offline, the tidy-up deletes nothing, not even the report of the
            // missing member.
            Assert.Contains(goneMember, ReportGuids());

            Click(admin, "Tidy up stray symptom reports", "stray item(s) found and deleted.");
            var left = ReportGuids();
            Assert.DoesNotContain(goneMember, left);
            Assert.DoesNotContain(noNote, left);
            Assert.All(kept, k => Assert.Contains(k, left));
            // Removes the two kept reports that this test made.
            foreach (var r in Rows("ReportedSymptom").Where(r => kept.Contains((string)r["comments"])))
                Delete("ReportedSymptom", r);
        }

        [Fact]
        public void SupportTabActsOnRequestsLicenseTabSelects()
        {
            var owner = TestSetup.Owner.MemberId;
            var clinician = NewMember("Derartu", 0);
            var mover = NewMember("Ebisa", 0);
            // A unique device id picks out this test's license request and, later, its license
            // row.
            var device = "REQ-" + Guid.NewGuid().ToString("N");
            var center = HeadlessHost.Run(() => DbHealthCenters.Instance.GetHealthCentersAsync()).First();
            // Five requests from three members; only the license request gets the center's short
            // name, and its last argument is the device id.
            foreach (var (from, type, subject, centerId, param) in new[] { (owner, 100, "RequestWindowsLicensing", center.CenterId, device),
                (clinician, 200, "RequestClinicalAccess", 0, "c"), (mover, 101, "RequestHealthCenterChange", 123456, "m"),
                (mover, 104, "RequestForGeneralSupport", 0, "m"), (clinician, 104, "RequestForGeneralSupport", 0, "c") })
                HeadlessHost.Run(() => Utils.SendTechSupportRequest(from, type, subject, "asks.", centerId, type == 100 ? center.ShortName : "", param));
            var admin = OpenAdmin(3);
            var list = admin.Field<ListView>("SupportRequestListView");
            Refresh(admin, list);
            var posted = Items<AdminPageViewModel.SupportRequestViewModel>(list).Select(r => r.DateTimeRequestPosted);
            // Requests are listed newest first.
            Assert.Equal(posted.OrderByDescending(d => d), posted);
            // Picks a row by sender and subject, taking the first match.
            AdminPageViewModel.SupportRequestViewModel Row(int from, string subject) =>
                Items<AdminPageViewModel.SupportRequestViewModel>(list).First(r => r.MemberIdFrom == from && r.MessageObject.MessageSubject == subject);

            // A license for the requesting device and center.
            var licenseRequest = Row(owner, "RequestWindowsLicensing");
            // Waits for an alert starting with this text, then polls the server until a license
            // row for the device appears.
            Menu(list, licenseRequest, "action support request", "Unable to register Windows for");
            TestSetup.Eventually(() => Rows("WinLicense").Any(l => (string)l["licenseDeviceId"] == device));
            var license = Rows("WinLicense").Single(l => (string)l["licenseDeviceId"] == device);
            // The license stores the center, the requester and a device string built from App's
            // values in exactly this format.
            Assert.Equal((center.CenterId, owner, $"{App.DeviceOsAndVer}; {App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}; {App.VersionString}"),
                ((int)license["licenseeId"], (int)license["requestingMemberId"], (string)license["licenseDeviceInfo"]));
            // Clinical access sets the member's flag and logs it.
            Menu(list, Row(clinician, "RequestClinicalAccess"), "action support request", Strings.AppStrings.SuccessCliniciansDashboard);
            // Masks the flags with the clinician bit; the result equals the bit only when it is
            // set.
            Assert.Equal((long)PermissionFlag.IsClinician, HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(clinician)).PermissionFlags & (long)PermissionFlag.IsClinician);
            TestSetup.Eventually(() => Logs().Any(l => l.EntryName == "MemberPermissionSetting" && l.SubjectId == clinician));
            // Not handled yet: the request stays.
            Menu(list, Row(mover, "RequestHealthCenterChange"), "action support request", "Not yet implemented.");
            var requests = Requests();
            // Acted-on requests are removed: the license one, matched by its device parameter, and
            // the clinical access one.
            Assert.DoesNotContain(requests, r => r.MessageCmdParamStr == device || r.MessageSubject == "RequestClinicalAccess" && r.MemberIdFrom == clinician);
            Assert.Contains(requests, r => r.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover);

            // Delete one from its menu, then the selected one, then all.
            Refresh(admin, list);
            Menu(list, Row(mover, "RequestHealthCenterChange"), "delete support request");
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.SupportRequestViewModel>(list).Any(r => r.MessageObject.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover)));
            var count = Items<AdminPageViewModel.SupportRequestViewModel>(list).Count;
            Tap(list, Row(mover, "RequestForGeneralSupport"));
            admin.Field<Button>("DeleteSelectedSupportRequestsButton").Click();
            // Deleting the one selected row leaves one row fewer, and the delete-all button is
            // then shown.
            Assert.True(HeadlessHost.WaitFor(() => Items<AdminPageViewModel.SupportRequestViewModel>(list).Count == count - 1 && TestSetup.IsShown(admin, "DeleteAllSupportRequestsButton")));
            // The clinician's general support request, which was not selected, is still on the
            // server.
            Assert.Contains(Requests(), r => r.MemberIdFrom == clinician && r.MessageSubject == "RequestForGeneralSupport");
            admin.Field<Button>("DeleteAllSupportRequestsButton").Click();
            // Deletes every support request on the server, including any left by other tests.
            TestSetup.Eventually(() => Requests().Count == 0);

            // License tab: the licenses listed; rows ticked one by one tick the header, the header ticks or clears all.
            HeadlessHost.Invoke(() => admin.CurrentPage = admin.Children[4]);
            // The Refresh button whose grandparent is the license tab's page.
            admin.Find<Button>(b => b.Text == "Refresh" && b.Parent.Parent == admin.Children[4]).Click();
            var vm = admin.Field<AdminPageViewModel>("ViewModel");
            Assert.True(HeadlessHost.WaitFor(() => vm.DataItems.Any(l => l.LicenseDeviceId == device)));
            // Takes the first CheckBox in the tab as the header.
            var header = admin.Children[4].Find<CheckBox>(c => true);
            HeadlessHost.Invoke(() => header.IsChecked = true);
            Assert.All(vm.DataItems, l => Assert.True(l.IsSelected));
            HeadlessHost.Invoke(() => header.IsChecked = false);
            Assert.All(vm.DataItems, l => Assert.False(l.IsSelected));
            var licenses = admin.Field<CollectionView>("LicenseItemsView");
            foreach (var item in vm.DataItems.ToList())
                HeadlessHost.Invoke(() => ((Grid)Cell(licenses, licenses.ItemTemplate, item)).Children.OfType<CheckBox>().Single().IsChecked = true);
            // Once every row is ticked, the header ticks itself.
            Assert.True(HeadlessHost.WaitFor(() => header.IsChecked));
            foreach (var id in new[] { clinician, mover })
                DeleteMember(id);
        }

        [Fact]
        public void LogsTabShowsAndClearsTheLastTabIsRememberedAndTheProfileButtonSwitches()
        {
            _ = TestSetup.Owner;
            AppFile.SaveLogText("AdminTest", "first", "I", true);
            AppFile.SaveLogText("AdminTest", "second", "W");
            var admin = OpenAdmin(5);
            var logs = admin.Field<ListView>("ThsListViewAppLogs");
            var order = admin.Field<CheckBox>("LogDisplayTimeMode");
            string[] Shown() => HeadlessHost.Invoke(() => ((IEnumerable<LocalAppLog>)logs.ItemsSource).Select(l => l.LogDescription).ToArray());

            HeadlessHost.Invoke(() => order.IsChecked = false);
            Click(admin, "logsrefresh");
            // Unticked shows the oldest log first.
            Assert.Equal(new[] { "first", "second" }, Shown());
            HeadlessHost.Invoke(() => order.IsChecked = true);
            Click(admin, "logsrefresh");
            // Ticked shows the newest log first.
            Assert.Equal(new[] { "second", "first" }, Shown());
            Click(admin, "logsclear");
            Assert.Equal(new[] { "App logs cleared by deleting." }, Shown());
            // After clearing, only the line that records the clearing remains.
            Assert.Single(AppFile.ReadLogLines());

            // The tab last shown is the one the page opens on next time.
            HeadlessHost.Invoke(() => admin.CurrentPage = admin.Children[3]);
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            HeadlessHost.Run(() => Shell.Current.GoToAsync("AdminPage"));
            admin = TestSetup.WaitForPage<AdminPage>();
            Assert.Equal("Support Requests", HeadlessHost.Invoke(() => admin.CurrentPage.Title));

            // With another profile on this phone the profile button opens the profile switch.
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.SaveItemAsync(new AddedMember { MemberId = 399999997, FirstName = "Feven", PreferredLanguage = "en" }));
            HeadlessHost.Invoke(() => ((IMenuItemController)admin.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            TestSetup.WaitForPage<ProfileSwitchPage>();
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.DeleteItemByMemberIdAsync(399999997));
        }

        // ---- helpers

        static AdminPage OpenAdmin(int tab)
        {
            // Read only for its effect; the value is discarded.
            _ = TestSetup.Owner;
            HeadlessHost.Invoke(() =>
            {
                AppSettings.IsAdminModeEnabled = true;
                // Set before navigating, because the page opens on the stored tab index.
                AppSettings.LastAdminPageSelectedIndex = tab;
            });
            // Going to MoreMenuPage first means the admin page is opened fresh.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            HeadlessHost.Run(() => Shell.Current.GoToAsync("AdminPage"));
            return TestSetup.WaitForPage<AdminPage>();
        }

        static void Click(Element root, string key, string alert = null, int seconds = 30)
        {
            // The mark is taken before the click, so WaitForAlert matches only alerts that come
            // after it.
            var mark = TestSetup.Mark();
            // A button matches on its command parameter or its text.
            root.Find<Button>(b => key.Equals(b.CommandParameter) || b.Text == key).Click();
            if (alert != null)
                TestSetup.WaitForAlert(alert, mark, seconds);
        }

        static void Post(AdminPage admin, string to, string subject, string body, string answer)
        {
            TestSetup.Type(admin, ("MemberIdTo", to), ("MessageSubject", subject), ("MessageBody", body));
            Click(admin, "Post", answer);
            // Waits up to 5 seconds for the wait modal to close; the result is not asserted.
            HeadlessHost.WaitFor(() => !(HeadlessHost.CurrentPage is PleaseWaitModalPage), 5);
        }

        static List<Message> Messages() => HeadlessHost.Run(() => DbMessages.Instance.GetMessagesAsync());

        static List<Message> Requests() => HeadlessHost.Run(() => DbMessages.Instance.GetAllSupportRequestsAsync());

        static List<SystemLog> Logs() => HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync());

        /// <summary>
        /// Deletes the row through the server's REST route by its id.
        /// </summary>
        static void Delete(string table, JObject row) => TestSetup.Server($"{table}/{row["id"]}", HttpMethod.Delete);

        static void DeleteMember(int id) => HeadlessHost.Run(async () => await DbMembers.Instance.DeleteMemberAsync(await DbMembers.Instance.GetMemberByIdAsync(id)));

        static List<JObject> Rows(string table) =>
            JArray.Parse(TestSetup.Server(table)).Cast<JObject>().ToList();

        /// <summary>
        /// Joins each property except id as text, for example "a": 1,"b": 2.
        /// </summary>
        static string WithoutId(JObject row) => string.Join(",", row.Properties().Where(p => p.Name != "id"));

        // A member on the server only, enrolled now.
        static int NewMember(string firstName, double latitude) => TestSetup.NewMember(new Member
        {
            FirstName = firstName, LastName = "Test", LocationLatitude = latitude, LocationLongitude = 38.75,
            EnrolledDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
        }).MemberId;

        /// <summary>
        /// A null ItemsSource gives an empty list.
        /// </summary>
        static List<T> Items<T>(ListView list) => HeadlessHost.Invoke(() => (list.ItemsSource as IEnumerable<T>)?.ToList() ?? new List<T>());

        static void Refresh(AdminPage admin, ListView list)
        {
            // ItemsSource is cleared first, so the wait below only ends when the refresh has set a
            // new source.
            HeadlessHost.Invoke(() => list.ItemsSource = null);
            // The refresh button whose grandparent is the list's parent, so it belongs to this
            // list's tab.
            admin.Find<Button>(b => "refresh".Equals(b.CommandParameter) && b.Parent.Parent == list.Parent).Click();
            Assert.True(HeadlessHost.WaitFor(() => list.ItemsSource != null && list.IsVisible, 30));
        }

        // A row tap as the platform reports it.
        static void Tap(ListView list, object row) => HeadlessHost.Invoke(() =>
        {
            var rows = ((IEnumerable<object>)list.ItemsSource).ToList();
            // A row is given either as the item itself or as a member id; FindIndex gives -1 when
            // nothing matches.
            list.NotifyRowTapped(rows.FindIndex(r => r == row || r is AdminPageViewModel.MembersViewModel m && m.MemberId.Equals(row)), null);
        });

        static string Report(int memberId, bool assessed, string noteGuid)
        {
            var guid = Guid.NewGuid().ToString();
            // AnonymizedId is the MD5 of the member id; the save must report success.
            Assert.True(HeadlessHost.Run(() => DbReportedSymptoms.Instance.SaveReportedSymptomAsync(new ReportedSymptom
            {
                AnonymizedId = memberId.MD5Hash(), IsAssessed = assessed, AssessmentLinkGuid = noteGuid, Comments = guid,
                ReportedOn = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
            }, true)));
            return guid;
        }

        static List<string> ReportGuids() => Rows("ReportedSymptom").Select(r => (string)r["comments"]).ToList();

        // The row the list's template makes for an item.
        static Element Cell(Element list, DataTemplate template, object item)
        {
            // The cell gets its Parent and BindingContext but is not added to the list's shown
            // rows.
            var cell = (Element)template.CreateContent();
            cell.Parent = list;
            cell.BindingContext = item;
            return cell;
        }

        // A row's context menu item, on the cell the list's template makes for that row.
        static void Menu(ListView list, object row, string text, string alert = null)
        {
            // Marked before the menu item is activated, for the same reason as in Click.
            var mark = TestSetup.Mark();
            HeadlessHost.Invoke(() =>
            {
                // Matches the row in the same way as Tap.
                var item = ((IEnumerable<object>)list.ItemsSource).First(r => r == row || r is AdminPageViewModel.MembersViewModel m && m.MemberId.Equals(row));
                ((IMenuItemController)((ViewCell)Cell(list, list.ItemTemplate, item)).ContextActions.First(m => m.Text == text)).Activate();
            });
            if (alert != null)
                TestSetup.WaitForAlert(alert, mark, 30);
        }
    }
}
