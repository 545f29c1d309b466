using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class AdminTests
    {
        [Fact]
        public void MessageTabPostsBroadcastAndPrivateMessagesAndRefusesBadRecipients()
        {
            var admin = OpenAdmin(6);
            var subject = "Notice " + Guid.NewGuid().ToString("N");
            Post(admin, "", subject, "Clinics open on Saturday.", "has been posted");
            var broadcast = Messages().Single(m => m.MessageSubject == subject);
            Assert.Equal((11, 0, "System Admin"), (broadcast.MessageType, broadcast.MemberIdTo, broadcast.MessageFrom));
            Assert.Contains(Logs(), l => l.EntryName == "MessageGeneralBroadcast" && l.LogEntry.Contains(subject) && !l.IsFailedAction);

            var owner = TestSetup.Owner.MemberId;
            Post(admin, owner.ToString(), subject + "p", "Your result is ready.", "has been posted");
            Assert.Equal(owner, Messages().Single(m => m.MessageSubject == subject + "p").MessageType);
            Assert.Contains(Logs(), l => l.EntryName == $"MessagePostingUnicast {owner}");

            // Refused before anything is posted: an unknown id, a malformed id, an empty body.
            Post(admin, "399999999", subject + "x", "body", "MemberId 399999999 doesn't exist.");
            Post(admin, "12345", subject + "x", "body", "MemberId 12345 is not valid.");
            Post(admin, "", subject + "x", " ", "Please type in the Message.");
            Assert.DoesNotContain(Messages(), m => m.MessageSubject == subject + "x");
        }

        [Fact]
        public void TablesTabDumpsEveryTableAndEachDumpedFileRestoresItsTable()
        {
            // Rows in the three tables the app itself never writes.
            HeadlessHost.Run(async () =>
            {
                await DbMedicines.Instance.SaveMedicineAsync(new Medicine(), true);
                await DbPrescriptions.Instance.SavePrescriptionAsync(new Prescription(), true);
                await DbVaccinations.Instance.SaveVaccinationAsync(new Vaccination(), true);
            });
            var admin = OpenAdmin(1);
            var started = DateTime.Now.AddSeconds(-1);
            var dump = admin.Find<Button>(b => "dump".Equals(b.CommandParameter));
            dump.Click();
            Assert.True(HeadlessHost.WaitFor(() => admin.Field<Label>("WinLicenseLabel").Text?.Length > 0, 30));
            Assert.Contains("successfully saved to Vaccination_", admin.Field<Label>("VaccinationLabel").Text);
            var files = Directory.GetFiles(FileSystem.AppDataDirectory, "*_*.json").Where(f => File.GetLastWriteTime(f) >= started).ToList();
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("Member_"));

            // Each file put back into its emptied table gives the same rows again (new ids).
            foreach (var file in files)
            {
                var table = Path.GetFileName(file).Split('_')[0];
                var before = Rows(table);
                foreach (var row in before) Server.DeleteAsync($"{table}/{row["id"]}").Wait();
                var mark = Mark();
                Xamarin.Essentials.Device.FilesToPick.Enqueue(file);
                admin.Find<Button>(b => "restore".Equals(b.CommandParameter)).Click();
                Assert.True(Alerted(mark, $"Successfully updated all {before.Count} items."), table);
                Assert.Equal(before.Select(WithoutId).OrderBy(s => s), Rows(table).Select(WithoutId).OrderBy(s => s));
            }
        }

        [Fact]
        public void MembersTabListsSelectsDeletesLocatesEditsSavesAndRestoresMembers()
        {
            var owner = TestSetup.Owner.MemberId;
            var extra = new[] { NewMember("Alemu", 9.01), NewMember("Birtukan", 0), NewMember("Chala", 0) };
            var admin = OpenAdmin(0);
            var list = admin.Field<ListView>("MembersListView");
            Refresh(admin, list);
            var rows = Items<AdminPageViewModel.MembersViewModel>(list);
            Assert.Equal(rows.Select(r => r.EnrolledDateTime).OrderByDescending(d => d), rows.Select(r => r.EnrolledDateTime));

            // Save all members to a file, as the later restore reads them.
            var mark = Mark();
            admin.Find<Button>(b => "savemember".Equals(b.CommandParameter)).Click();
            Assert.True(Alerted(mark, "Successfully persisted to file Member-"));
            var saved = Directory.GetFiles(FileSystem.AppDataDirectory, "Member-*.json").OrderBy(File.GetLastWriteTime).Last();

            // Location and edit from a row's menu.
            Menu(list, extra[0], "location");
            Assert.True(HeadlessHost.WaitFor(() => Xamarin.Essentials.Device.Opened.Any(o => o.StartsWith("map:9.01,") && o.Contains("Alemu"))));
            Menu(list, extra[0], "edit");
            Assert.True(TestSetup.IsShown(admin, "MembersEditScrollView"));
            Assert.Equal("Alemu", admin.Field<ScrollView>("MembersEditScrollView").Find<Entry>(e => e.Placeholder == "First name").Text);
            admin.Find<Button>(b => "editcancel".Equals(b.CommandParameter)).Click();
            // The edit leaves the other tabs bound to the page's view model (the License list).
            Assert.Same(admin.Field<AdminPageViewModel>("ViewModel").DataItems, HeadlessHost.Invoke(() => admin.Field<CollectionView>("LicenseItemsView").ItemsSource));

            // Delete one from its menu.
            Menu(list, extra[0], "delete");
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.MembersViewModel>(list).Any(r => r.MemberId == extra[0])));
            Assert.Null(HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(extra[0])));

            // Row taps select; the header ticks only when all rows are; "select all" selects every row.
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            var image = admin.Field<Image>("MemberCheckBoxImage");
            Assert.Equal("unselected.png", HeadlessHost.Invoke(() => ((FileImageSource)image.Source).File));
            HeadlessHost.Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Assert.All(Items<AdminPageViewModel.MembersViewModel>(list), r => Assert.True(r.IsSelected));
            HeadlessHost.Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            HeadlessHost.Answers.Enqueue(true);
            admin.Find<Button>(b => "deletemember".Equals(b.CommandParameter)).Click();
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.MembersViewModel>(list).Any(r => extra.Contains(r.MemberId))));
            Assert.NotNull(HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner)));

            // Restore the three from the saved file.
            var back = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(saved)).Where(m => extra.Contains((int)m["MemberId"]));
            var file = Path.Combine(Path.GetTempPath(), $"members-{Guid.NewGuid():N}.json");
            File.WriteAllText(file, new Newtonsoft.Json.Linq.JArray(back).ToString());
            Xamarin.Essentials.Device.FilesToPick.Enqueue(file);
            mark = Mark();
            admin.Find<Button>(b => "restoremember".Equals(b.CommandParameter)).Click();
            Assert.True(Alerted(mark, "Successfully updated all 3 items."));
            Assert.True(HeadlessHost.WaitFor(() => Items<AdminPageViewModel.MembersViewModel>(list).Count(r => extra.Contains(r.MemberId)) == 3));
            foreach (var id in extra)
                HeadlessHost.Run(async () => await DbMembers.Instance.DeleteMemberAsync(await DbMembers.Instance.GetMemberByIdAsync(id)));
        }

        [Fact]
        public void CommandsTabInitialisesClinicalDataAndTidiesUpStrayReports()
        {
            var owner = TestSetup.Owner.MemberId;
            var admin = OpenAdmin(2);
            var mark = Mark();
            admin.Find<Button>(b => b.Text == "Initialise clinical database").Click();
            Assert.True(Alerted(mark, "Clinical database initialisation is done.", 120));
            Assert.True(AppSettings.IsHealthCentersUploaded && AppSettings.IsSymptomsDataUploaded);
            Assert.NotEmpty(Rows("ClinicalSymptom"));

            var note = Guid.NewGuid().ToString();
            HeadlessHost.Run(() => DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(new AssessmentNote { AssessmentGuid = note, SubjectId = owner }, true));
            var goneMember = Report(399999998, false, null);
            var noNote = Report(owner, true, Guid.NewGuid().ToString());
            var kept = new[] { Report(owner, true, note), Report(owner, false, null) };

            // Without members nothing can be told apart, so nothing is deleted.
            var members = Rows("Member");
            foreach (var m in members) Server.DeleteAsync($"Member/{m["id"]}").Wait();
            mark = Mark();
            admin.Find<Button>(b => b.Text == "Tidy up stray symptom reports").Click();
            Assert.True(Alerted(mark, "No members were returned"));
            foreach (var m in members) Server.PostAsync("Member", new System.Net.Http.StringContent(m.ToString(), System.Text.Encoding.UTF8, "application/json")).Wait();
            Assert.Contains(goneMember, ReportGuids());

            mark = Mark();
            admin.Find<Button>(b => b.Text == "Tidy up stray symptom reports").Click();
            Assert.True(Alerted(mark, "stray item(s) found and deleted."));
            var left = ReportGuids();
            Assert.DoesNotContain(goneMember, left);
            Assert.DoesNotContain(noNote, left);
            Assert.All(kept, k => Assert.Contains(k, left));
        }

        [Fact]
        public void SupportTabActsOnRequestsAndLicenseTabListsAndSelectsLicences()
        {
            var owner = TestSetup.Owner.MemberId;
            var clinician = NewMember("Derartu", 0);
            var mover = NewMember("Ebisa", 0);
            var device = "REQ-" + Guid.NewGuid().ToString("N");
            var centre = HeadlessHost.Run(() => DbHealthCenters.Instance.GetHealthCentersAsync()).First();
            HeadlessHost.Run(async () =>
            {
                await Utils.SendTechSupportRequest(owner, 100, "RequestWindowsLicensing", "requested for Windows licensing.", centre.CenterId, centre.ShortName, device);
                await Utils.SendTechSupportRequest(clinician, 200, "RequestClinicalAccess", "requested for CLINICAL access permission.", 0, "", $"{clinician}-200");
                await Utils.SendTechSupportRequest(mover, 101, "RequestHealthCenterChange", "requested for changing Health Center.", 123456, "", $"{mover}-101");
                await Utils.SendTechSupportRequest(mover, 104, "RequestForGeneralSupport", "requested for general support.", 0, "", $"{mover}-104");
                await Utils.SendTechSupportRequest(clinician, 104, "RequestForGeneralSupport", "requested for general support.", 0, "", $"{clinician}-104");
            });
            var admin = OpenAdmin(3);
            var list = admin.Field<ListView>("SupportRequestListView");
            Refresh(admin, list);
            var rows = Items<AdminPageViewModel.SupportRequestViewModel>(list);
            Assert.Equal(rows.Select(r => r.DateTimeRequestPosted).OrderByDescending(d => d), rows.Select(r => r.DateTimeRequestPosted));
            AdminPageViewModel.SupportRequestViewModel Row(int from, string subject) =>
                Items<AdminPageViewModel.SupportRequestViewModel>(list).First(r => r.MemberIdFrom == from && r.MessageObject.MessageSubject == subject);

            // A licence for the requesting device and centre.
            var licenceRequest = Row(owner, "RequestWindowsLicensing").MessageObject;
            Menu(list, Row(owner, "RequestWindowsLicensing"), "action support request");
            Assert.True(Until(() => Rows("WinLicense").Any(l => (string)l["licenseDeviceId"] == device)));
            var licence = Rows("WinLicense").Single(l => (string)l["licenseDeviceId"] == device);
            Assert.Equal((centre.CenterId, owner, licenceRequest.MessageTag),
                ((int)licence["licenseeId"], (int)licence["requestingMemberId"], (string)licence["licenseDeviceInfo"]));
            // Clinical access sets the member's flag and logs it.
            var mark = Mark();
            Menu(list, Row(clinician, "RequestClinicalAccess"), "action support request");
            Assert.True(Alerted(mark, Strings.AppStrings.SuccessCliniciansDashboard));
            Assert.Equal((long)PermissionFlag.IsClinician, HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(clinician)).PermissionFlags & (long)PermissionFlag.IsClinician);
            Assert.True(Until(() => Logs().Any(l => l.EntryName == "MemberPermissionSetting" && l.SubjectId == clinician)));
            // Not handled yet: the request stays.
            mark = Mark();
            Menu(list, Row(mover, "RequestHealthCenterChange"), "action support request");
            Assert.True(Alerted(mark, "Not yet implemented."));
            var requests = HeadlessHost.Run(() => DbMessages.Instance.GetAllSupportRequestsAsync());
            Assert.DoesNotContain(requests, r => r.MessageCmdParamStr == device || r.MessageSubject == "RequestClinicalAccess" && r.MemberIdFrom == clinician);
            Assert.Contains(requests, r => r.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover);

            // Delete one from its menu, then the selected one, then all.
            Refresh(admin, list);
            Menu(list, Row(mover, "RequestHealthCenterChange"), "delete support request");
            Assert.True(HeadlessHost.WaitFor(() => !Items<AdminPageViewModel.SupportRequestViewModel>(list).Any(r => r.MessageObject.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover)));
            var count = Items<AdminPageViewModel.SupportRequestViewModel>(list).Count;
            Tap(list, Row(mover, "RequestForGeneralSupport"));
            admin.Field<Button>("DeleteSelectedSupportRequestsButton").Click();
            Assert.True(HeadlessHost.WaitFor(() => Items<AdminPageViewModel.SupportRequestViewModel>(list).Count == count - 1 && TestSetup.IsShown(admin, "DeleteAllSupportRequestsButton")));
            Assert.Contains(HeadlessHost.Run(() => DbMessages.Instance.GetAllSupportRequestsAsync()), r => r.MemberIdFrom == clinician && r.MessageSubject == "RequestForGeneralSupport");
            admin.Field<Button>("DeleteAllSupportRequestsButton").Click();
            Assert.True(Until(() => HeadlessHost.Run(() => DbMessages.Instance.GetAllSupportRequestsAsync()).Count == 0));

            // License tab: the licences listed; rows ticked one by one tick the header, the header ticks or clears all.
            HeadlessHost.Invoke(() => admin.CurrentPage = admin.Children[4]);
            admin.Find<Button>(b => b.Text == "Refresh" && b.Parent.Parent == admin.Children[4]).Click();
            var vm = admin.Field<AdminPageViewModel>("ViewModel");
            Assert.True(HeadlessHost.WaitFor(() => vm.DataItems.Any(l => l.LicenseDeviceId == device)));
            var header = admin.Children[4].Find<CheckBox>(c => true);
            HeadlessHost.Invoke(() => header.IsChecked = true);
            Assert.All(vm.DataItems, l => Assert.True(l.IsSelected));
            HeadlessHost.Invoke(() => header.IsChecked = false);
            Assert.All(vm.DataItems, l => Assert.False(l.IsSelected));
            HeadlessHost.Invoke(() =>
            {
                var collection = admin.Field<CollectionView>("LicenseItemsView");
                foreach (var item in vm.DataItems.ToList())
                {
                    var rowView = (View)collection.ItemTemplate.CreateContent();
                    rowView.Parent = collection;
                    rowView.BindingContext = item;
                    ((Grid)rowView).Children.OfType<CheckBox>().Single().IsChecked = true;
                }
            });
            Assert.True(HeadlessHost.WaitFor(() => header.IsChecked));
        }

        [Fact]
        public void LogsTabShowsTheAppLogInEitherOrderAndClearsIt_TabIsRemembered_ProfileButtonSwitches()
        {
            _ = TestSetup.Owner;
            AppFile.SaveLogText("AdminTest", "first", "I", true);
            AppFile.SaveLogText("AdminTest", "second", "W");
            var admin = OpenAdmin(5);
            var logs = admin.Field<ListView>("ThsListViewAppLogs");
            var order = admin.Field<CheckBox>("LogDisplayTimeMode");
            string[] Shown() => HeadlessHost.Invoke(() => ((IEnumerable<LocalAppLog>)logs.ItemsSource).Select(l => l.LogDescription).ToArray());

            HeadlessHost.Invoke(() => order.IsChecked = false);
            admin.Find<Button>(b => "logsrefresh".Equals(b.CommandParameter)).Click();
            Assert.Equal(new[] { "first", "second" }, Shown());
            HeadlessHost.Invoke(() => order.IsChecked = true);
            admin.Find<Button>(b => "logsrefresh".Equals(b.CommandParameter)).Click();
            Assert.Equal(new[] { "second", "first" }, Shown());
            admin.Find<Button>(b => "logsclear".Equals(b.CommandParameter)).Click();
            Assert.Equal(new[] { "App logs cleared by deleting." }, Shown());
            Assert.Single(AppFile.ReadLogLinesAsync());

            // The tab last shown is the one the page opens on next time.
            HeadlessHost.Invoke(() => admin.CurrentPage = admin.Children[3]);
            Assert.Equal(3, AppSettings.LastAdminPageSelectedIndex);
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            HeadlessHost.Run(() => Shell.Current.GoToAsync("AdminPage"));
            admin = TestSetup.WaitForPage<AdminPage>();
            Assert.Equal("Support Requests", HeadlessHost.Invoke(() => admin.CurrentPage.Title));

            // With another profile on this phone the profile button opens the profile switch.
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.SaveItemAsync(new AddedMember { MemberId = 399999997, FirstName = "Feven", PreferredLanguage = "en" }));
            HeadlessHost.Invoke(() => ((IMenuItemController)admin.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            TestSetup.WaitForPage<ProfileSwitchPage>();
        }

        // ---- helpers

        static readonly System.Net.Http.HttpClient Server = new System.Net.Http.HttpClient
        {
            BaseAddress = new Uri((Environment.GetEnvironmentVariable("THS_API_BASE") ?? "http://127.0.0.1:5080/api") + "/")
        };

        static class FileSystem
        {
            internal static string AppDataDirectory => Xamarin.Essentials.FileSystem.AppDataDirectory;
        }

        static AdminPage OpenAdmin(int tab)
        {
            _ = TestSetup.Owner;
            HeadlessHost.Invoke(() => { AppSettings.IsAdminModeEnabled = true; AppSettings.LastAdminPageSelectedIndex = tab; });
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            HeadlessHost.Run(() => Shell.Current.GoToAsync("AdminPage"));
            return TestSetup.WaitForPage<AdminPage>();
        }

        /// <summary>Waits for a condition that asks the server (so not on the main thread).</summary>
        static bool Until(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; System.Threading.Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        static int Mark() { lock (HeadlessHost.Log) return HeadlessHost.Log.Count; }

        static bool Alerted(int mark, string text, int seconds = 30) =>
            HeadlessHost.WaitFor(() => { lock (HeadlessHost.Log) return HeadlessHost.Log.Skip(mark).Any(l => l.StartsWith("[alert]") && l.Contains(text)); }, seconds);

        static void Post(AdminPage admin, string to, string subject, string body, string answer)
        {
            TestSetup.Type(admin, ("MemberIdTo", to), ("MessageSubject", subject), ("MessageBody", body));
            var mark = Mark();
            admin.Find<Button>(b => b.Text == "Post").Click();
            Assert.True(Alerted(mark, answer), answer);
            HeadlessHost.WaitFor(() => !(HeadlessHost.CurrentPage is PleaseWaitModalPage), 5);
        }

        static List<Message> Messages() => HeadlessHost.Run(() => DbMessages.Instance.GetMessagesAsync());

        static List<SystemLog> Logs() => HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync());

        static List<Newtonsoft.Json.Linq.JObject> Rows(string table) =>
            Newtonsoft.Json.Linq.JArray.Parse(Server.GetStringAsync(table).Result).Cast<Newtonsoft.Json.Linq.JObject>().ToList();

        static string WithoutId(Newtonsoft.Json.Linq.JObject row)
        {
            var copy = (Newtonsoft.Json.Linq.JObject)row.DeepClone();
            copy.Remove("id");
            return copy.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>A member on the server only (not enrolled on this phone), enrolled now.</summary>
        static int NewMember(string firstName, double latitude)
        {
            var id = 700000000 + new Random().Next(99999999);
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(new Member
            {
                MemberId = id, FirstName = firstName, LastName = "Test", LocationLatitude = latitude, LocationLongitude = 38.75,
                EnrolledDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
            }, true)));
            return id;
        }

        static List<T> Items<T>(ListView list) => HeadlessHost.Invoke(() => (list.ItemsSource as IEnumerable<T>)?.ToList() ?? new List<T>());

        static void Refresh(AdminPage admin, ListView list)
        {
            HeadlessHost.Invoke(() => list.ItemsSource = null);
            admin.Find<Button>(b => "refresh".Equals(b.CommandParameter) && b.Parent.Parent == list.Parent).Click();
            Assert.True(HeadlessHost.WaitFor(() => list.ItemsSource != null && list.IsVisible, 30));
        }

        /// <summary>A row tap as the platform reports it.</summary>
        static void Tap(ListView list, object row) => HeadlessHost.Invoke(() =>
        {
            var rows = ((IEnumerable<object>)list.ItemsSource).ToList();
            list.NotifyRowTapped(rows.FindIndex(r => r == row || r is AdminPageViewModel.MembersViewModel m && m.MemberId.Equals(row)), null);
        });

        static string Report(int memberId, bool assessed, string noteGuid)
        {
            var guid = Guid.NewGuid().ToString();
            Assert.True(HeadlessHost.Run(() => DbReportedSymptoms.Instance.SaveReportedSymptomAsync(new ReportedSymptom
            {
                AnonymizedId = memberId.MD5Hash(), IsAssessed = assessed, AssessmentLinkGuid = noteGuid, Comments = guid,
                ReportedOn = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
            }, true)));
            return guid;
        }

        static List<string> ReportGuids() => Rows("ReportedSymptom").Select(r => (string)r["comments"]).ToList();

        /// <summary>A row's context menu item, on the cell the list's template makes for that row.</summary>
        static void Menu(ListView list, object row, string text) => HeadlessHost.Invoke(() =>
        {
            var item = ((IEnumerable<object>)list.ItemsSource).First(r => r == row || r is AdminPageViewModel.MembersViewModel m && m.MemberId.Equals(row));
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.Parent = list;
            cell.BindingContext = item;
            ((IMenuItemController)cell.ContextActions.First(m => m.Text == text)).Activate();
        });
    }
}
