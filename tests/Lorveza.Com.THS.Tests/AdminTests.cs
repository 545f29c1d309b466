using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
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
using static Lorveza.Com.THS.Host.HeadlessHost;
using Phone = Xamarin.Essentials.Device;
using FileSystem = Xamarin.Essentials.FileSystem;
using JArray = Newtonsoft.Json.Linq.JArray;
using JObject = Newtonsoft.Json.Linq.JObject;
using MemberRow = Lorveza.Com.THS.ViewModels.AdminPageViewModel.MembersViewModel;
using RequestRow = Lorveza.Com.THS.ViewModels.AdminPageViewModel.SupportRequestViewModel;

namespace Lorveza.Com.THS.Tests
{
    public class AdminTests
    {
        [Fact]
        public void MessageTabPostsAndRefusesBadRecipients()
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
            // Other tests' timers would fetch them.
            foreach (var m in Messages().Where(m => m.MessageSubject.StartsWith(subject)))
                Run(() => DbMessages.Instance.DeleteMessageAsync(m));
        }

        [Fact]
        public void TablesTabDumpsAndRestoresEveryTable()
        {
            // Rows in the three tables the app itself never writes.
            Run(() => DbMedicines.Instance.SaveMedicineAsync(new Medicine(), true));
            Run(() => DbPrescriptions.Instance.SavePrescriptionAsync(new Prescription(), true));
            Run(() => DbVaccinations.Instance.SaveVaccinationAsync(new Vaccination(), true));
            var admin = OpenAdmin(1);
            var started = DateTime.Now.AddSeconds(-1);
            Click(admin, "dump");
            Wait(() => admin.Field<Label>("WinLicenseLabel").Text?.Length > 0, 30);
            Assert.Contains("successfully saved to Vaccination_", admin.Field<Label>("VaccinationLabel").Text);
            var files = Directory.GetFiles(FileSystem.AppDataDirectory, "*_*.json").Where(f => File.GetLastWriteTime(f) >= started).ToList();
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("Member_"));

            // Each file put back into its emptied table gives the same rows again (new ids). The
            // members keep theirs: their restore is the Members tab's.
            foreach (var file in files.Where(f => !Path.GetFileName(f).StartsWith("Member_")))
            {
                var table = Path.GetFileName(file).Split('_')[0];
                var before = Rows(table);
                foreach (var row in before) Delete(table, row);
                Phone.FilesToPick.Enqueue(file);
                Click(admin, "restore", $"Successfully updated all {before.Count} items.");
                Assert.Equal(before.Select(WithoutId).OrderBy(s => s), Rows(table).Select(WithoutId).OrderBy(s => s));
            }
        }

        [Fact]
        public void MembersTabListsSelectsDeletesLocatesEditsSavesAndRestores()
        {
            var owner = TestSetup.Owner.MemberId;
            var extra = new[] { NewMember("Alemu", 9.01), NewMember("Birtukan", 0), NewMember("Chala", 0) };
            var admin = OpenAdmin(0);
            var list = admin.Field<ListView>("MembersListView");
            Refresh(admin, list);
            var enrolled = Items<MemberRow>(list).Select(r => r.EnrolledDateTime);
            Assert.Equal(enrolled.OrderByDescending(d => d), enrolled);

            // Save all members to a file, as the later restore reads them.
            Click(admin, "savemember", "Successfully persisted to file Member-");
            var saved = Directory.GetFiles(FileSystem.AppDataDirectory, "Member-*.json").OrderBy(File.GetLastWriteTime).Last();

            // Location and edit from a row's menu.
            Menu(list, extra[0], "location");
            Wait(() => Phone.Opened.Any(o => o.StartsWith("map:9.01,") && o.Contains("Alemu")));
            Menu(list, extra[0], "edit");
            Assert.True(TestSetup.IsShown(admin, "MembersEditScrollView"));
            Assert.Equal("Alemu", admin.Field<ScrollView>("MembersEditScrollView").Find<Entry>(e => e.Placeholder == "First name").Text);
            Click(admin, "editcancel");
            // The edit leaves the other tabs bound to the page's view model (the License list).
            Assert.Same(admin.Field<AdminPageViewModel>("ViewModel").DataItems, Invoke(() => admin.Field<CollectionView>("LicenseItemsView").ItemsSource));

            // Delete one from its menu.
            Menu(list, extra[0], "delete");
            Wait(() => !Items<MemberRow>(list).Any(r => r.MemberId == extra[0]));
            Assert.Null(Run(() => DbMembers.Instance.GetMemberByIdAsync(extra[0])));

            // Row taps select; the header ticks only when all rows are; "select all" selects every row.
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            var image = admin.Field<Image>("MemberCheckBoxImage");
            Assert.Equal("unselected.png", Invoke(() => ((FileImageSource)image.Source).File));
            Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Assert.All(Items<MemberRow>(list), r => Assert.True(r.IsSelected));
            Invoke(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            Tap(list, extra[1]);
            Tap(list, extra[2]);
            Answers.Enqueue(true);
            Click(admin, "deletemember");
            Wait(() => !Items<MemberRow>(list).Any(r => extra.Contains(r.MemberId)));
            Assert.NotNull(Run(() => DbMembers.Instance.GetMemberByIdAsync(owner)));

            // Restore the three from the saved file.
            var back = JArray.Parse(File.ReadAllText(saved)).Where(m => extra.Contains((int)m["MemberId"]));
            var file = Path.Combine(Path.GetTempPath(), $"members-{Guid.NewGuid():N}.json");
            File.WriteAllText(file, new JArray(back).ToString());
            Phone.FilesToPick.Enqueue(file);
            Click(admin, "restoremember", "Successfully updated all 3 items.");
            Wait(() => Items<MemberRow>(list).Count(r => extra.Contains(r.MemberId)) == 3);
            foreach (var id in extra)
                DeleteMember(id);
        }

        [Fact]
        public void CommandsTabInitialisesAndTidiesUp()
        {
            var owner = TestSetup.Owner.MemberId;
            var admin = OpenAdmin(2);
            Click(admin, "Initialise clinical database", "Clinical database initialisation is done.", 120);
            Assert.True(AppSettings.IsHealthCentersUploaded && AppSettings.IsSymptomsDataUploaded);
            Assert.NotEmpty(Rows("ClinicalSymptom"));

            // Reports marked assessed with no link at all (the app links every assessed report)
            // cannot be looked up by the tidy-up: other tests' seeded ones are removed first.
            foreach (var r in Rows("ReportedSymptom").Where(r => (bool)r["isAssessed"] && r["assessmentLinkGuid"]?.Type != Newtonsoft.Json.Linq.JTokenType.String))
                Delete("ReportedSymptom", r);
            var note = Guid.NewGuid().ToString();
            Run(() => DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(new AssessmentNote { AssessmentGuid = note, SubjectId = owner }, true));
            var goneMember = Report(399999998, false, null);
            var noNote = Report(owner, true, Guid.NewGuid().ToString());
            var kept = new[] { Report(owner, true, note), Report(owner, false, null) };

            // When the members cannot be fetched nothing is deleted.
            var rest = typeof(DbMembers).GetField("_restService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DbMembers.Instance);
            var client = rest.GetType().GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance);
            var online = client.GetValue(rest);
            client.SetValue(rest, new HttpClient(new Offline()));
            try { Click(admin, "Tidy up stray symptom reports", "No members were returned"); }
            finally { client.SetValue(rest, online); }
            Assert.Contains(goneMember, ReportGuids());

            Click(admin, "Tidy up stray symptom reports", "stray item(s) found and deleted.");
            var left = ReportGuids();
            Assert.DoesNotContain(goneMember, left);
            Assert.DoesNotContain(noNote, left);
            Assert.All(kept, k => Assert.Contains(k, left));
            foreach (var r in Rows("ReportedSymptom").Where(r => kept.Contains((string)r["comments"])))
                Delete("ReportedSymptom", r);
        }

        [Fact]
        public void SupportTabActsOnRequestsLicenseTabSelects()
        {
            var owner = TestSetup.Owner.MemberId;
            var clinician = NewMember("Derartu", 0);
            var mover = NewMember("Ebisa", 0);
            var device = "REQ-" + Guid.NewGuid().ToString("N");
            var centre = Run(() => DbHealthCenters.Instance.GetHealthCentersAsync()).First();
            foreach (var (from, type, subject, centreId, param) in new[] { (owner, 100, "RequestWindowsLicensing", centre.CenterId, device),
                (clinician, 200, "RequestClinicalAccess", 0, "c"), (mover, 101, "RequestHealthCenterChange", 123456, "m"),
                (mover, 104, "RequestForGeneralSupport", 0, "m"), (clinician, 104, "RequestForGeneralSupport", 0, "c") })
                Run(() => Utils.SendTechSupportRequest(from, type, subject, "asks.", centreId, type == 100 ? centre.ShortName : "", param));
            var admin = OpenAdmin(3);
            var list = admin.Field<ListView>("SupportRequestListView");
            Refresh(admin, list);
            var posted = Items<RequestRow>(list).Select(r => r.DateTimeRequestPosted);
            Assert.Equal(posted.OrderByDescending(d => d), posted);
            RequestRow Row(int from, string subject) =>
                Items<RequestRow>(list).First(r => r.MemberIdFrom == from && r.MessageObject.MessageSubject == subject);

            // A licence for the requesting device and centre.
            var licenceRequest = Row(owner, "RequestWindowsLicensing");
            Menu(list, licenceRequest, "action support request");
            Until(() => Rows("WinLicense").Any(l => (string)l["licenseDeviceId"] == device));
            var licence = Rows("WinLicense").Single(l => (string)l["licenseDeviceId"] == device);
            Assert.Equal((centre.CenterId, owner, licenceRequest.AppVersionString),
                ((int)licence["licenseeId"], (int)licence["requestingMemberId"], (string)licence["licenseDeviceInfo"]));
            // Clinical access sets the member's flag and logs it.
            Menu(list, Row(clinician, "RequestClinicalAccess"), "action support request", Strings.AppStrings.SuccessCliniciansDashboard);
            Assert.Equal((long)PermissionFlag.IsClinician, Run(() => DbMembers.Instance.GetMemberByIdAsync(clinician)).PermissionFlags & (long)PermissionFlag.IsClinician);
            Until(() => Logs().Any(l => l.EntryName == "MemberPermissionSetting" && l.SubjectId == clinician));
            // Not handled yet: the request stays.
            Menu(list, Row(mover, "RequestHealthCenterChange"), "action support request", "Not yet implemented.");
            var requests = Requests();
            Assert.DoesNotContain(requests, r => r.MessageCmdParamStr == device || r.MessageSubject == "RequestClinicalAccess" && r.MemberIdFrom == clinician);
            Assert.Contains(requests, r => r.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover);

            // Delete one from its menu, then the selected one, then all.
            Refresh(admin, list);
            Menu(list, Row(mover, "RequestHealthCenterChange"), "delete support request");
            Wait(() => !Items<RequestRow>(list).Any(r => r.MessageObject.MessageSubject == "RequestHealthCenterChange" && r.MemberIdFrom == mover));
            var count = Items<RequestRow>(list).Count;
            Tap(list, Row(mover, "RequestForGeneralSupport"));
            admin.Field<Button>("DeleteSelectedSupportRequestsButton").Click();
            Wait(() => Items<RequestRow>(list).Count == count - 1 && TestSetup.IsShown(admin, "DeleteAllSupportRequestsButton"));
            Assert.Contains(Requests(), r => r.MemberIdFrom == clinician && r.MessageSubject == "RequestForGeneralSupport");
            admin.Field<Button>("DeleteAllSupportRequestsButton").Click();
            Until(() => Requests().Count == 0);

            // License tab: the licences listed; rows ticked one by one tick the header, the header ticks or clears all.
            Invoke(() => admin.CurrentPage = admin.Children[4]);
            admin.Find<Button>(b => b.Text == "Refresh" && b.Parent.Parent == admin.Children[4]).Click();
            var vm = admin.Field<AdminPageViewModel>("ViewModel");
            Wait(() => vm.DataItems.Any(l => l.LicenseDeviceId == device));
            var header = admin.Children[4].Find<CheckBox>(c => true);
            Invoke(() => header.IsChecked = true);
            Assert.All(vm.DataItems, l => Assert.True(l.IsSelected));
            Invoke(() => header.IsChecked = false);
            Assert.All(vm.DataItems, l => Assert.False(l.IsSelected));
            var licences = admin.Field<CollectionView>("LicenseItemsView");
            foreach (var item in vm.DataItems.ToList())
                Invoke(() => ((Grid)Cell(licences, licences.ItemTemplate, item)).Children.OfType<CheckBox>().Single().IsChecked = true);
            Wait(() => header.IsChecked);
            foreach (var id in new[] { clinician, mover })
                DeleteMember(id);
        }

        [Fact]
        public void LogsTabShowsAndClears_TabRemembered_ProfileButton()
        {
            _ = TestSetup.Owner;
            AppFile.SaveLogText("AdminTest", "first", "I", true);
            AppFile.SaveLogText("AdminTest", "second", "W");
            var admin = OpenAdmin(5);
            var logs = admin.Field<ListView>("ThsListViewAppLogs");
            var order = admin.Field<CheckBox>("LogDisplayTimeMode");
            string[] Shown() => Invoke(() => ((IEnumerable<LocalAppLog>)logs.ItemsSource).Select(l => l.LogDescription).ToArray());

            Invoke(() => order.IsChecked = false);
            Click(admin, "logsrefresh");
            Assert.Equal(new[] { "first", "second" }, Shown());
            Invoke(() => order.IsChecked = true);
            Click(admin, "logsrefresh");
            Assert.Equal(new[] { "second", "first" }, Shown());
            Click(admin, "logsclear");
            Assert.Equal(new[] { "App logs cleared by deleting." }, Shown());
            Assert.Single(AppFile.ReadLogLinesAsync());

            // The tab last shown is the one the page opens on next time.
            Invoke(() => admin.CurrentPage = admin.Children[3]);
            Assert.Equal(3, AppSettings.LastAdminPageSelectedIndex);
            Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            Run(() => Shell.Current.GoToAsync("AdminPage"));
            admin = TestSetup.WaitForPage<AdminPage>();
            Assert.Equal("Support Requests", Invoke(() => admin.CurrentPage.Title));

            // With another profile on this phone the profile button opens the profile switch.
            Run(() => DbLocalAddedMembers.Instance.SaveItemAsync(new AddedMember { MemberId = 399999997, FirstName = "Feven", PreferredLanguage = "en" }));
            Invoke(() => ((IMenuItemController)admin.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            TestSetup.WaitForPage<ProfileSwitchPage>();
            Run(() => DbLocalAddedMembers.Instance.DeleteItemByMemberIdAsync(399999997));
        }

        // ---- helpers

        // A phone without network: every request fails.
        class Offline : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken token) =>
                throw new HttpRequestException("no network");
        }

        static readonly HttpClient Server = new HttpClient
        {
            BaseAddress = new Uri(string.Format(Constants.CONSTANT.RestUrl, ""))
        };

        static AdminPage OpenAdmin(int tab)
        {
            _ = TestSetup.Owner;
            Invoke(() => { AppSettings.IsAdminModeEnabled = true; AppSettings.LastAdminPageSelectedIndex = tab; });
            Run(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            Run(() => Shell.Current.GoToAsync("AdminPage"));
            return TestSetup.WaitForPage<AdminPage>();
        }

        // WaitFor for conditions that ask the server, which must not block the main thread.
        static void Until(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); System.Threading.Thread.Sleep(100))
                Assert.True(DateTime.UtcNow < end);
        }

        static void Wait(Func<bool> condition, int seconds = 20) => Assert.True(WaitFor(condition, seconds));

        static void Click(Element root, string key, string alert = null, int seconds = 30)
        {
            var mark = Mark();
            root.Find<Button>(b => key.Equals(b.CommandParameter) || b.Text == key).Click();
            if (alert != null) Alerted(mark, alert, seconds);
        }

        static int Mark() { lock (Log) return Log.Count; }

        static void Alerted(int mark, string text, int seconds = 30) => Assert.True(WaitFor(() => { lock (Log) return Log.Skip(mark).Any(l => l.StartsWith("[alert]") && l.Contains(text)); }, seconds), text);

        static void Post(AdminPage admin, string to, string subject, string body, string answer)
        {
            TestSetup.Type(admin, ("MemberIdTo", to), ("MessageSubject", subject), ("MessageBody", body));
            Click(admin, "Post", answer);
            WaitFor(() => !(CurrentPage is PleaseWaitModalPage), 5);
        }

        static List<Message> Messages() => Run(() => DbMessages.Instance.GetMessagesAsync());

        static List<Message> Requests() => Run(() => DbMessages.Instance.GetAllSupportRequestsAsync());

        static List<SystemLog> Logs() => Run(() => DbSystemLogs.Instance.GetSystemLogsAsync());

        static void Delete(string table, JObject row) => Server.DeleteAsync($"{table}/{row["id"]}").Wait();

        static void DeleteMember(int id) => Run(async () => await DbMembers.Instance.DeleteMemberAsync(await DbMembers.Instance.GetMemberByIdAsync(id)));

        static List<JObject> Rows(string table) =>
            JArray.Parse(Server.GetStringAsync(table).Result).Cast<JObject>().ToList();

        static string WithoutId(JObject row) => string.Join(",", row.Properties().Where(p => p.Name != "id"));

        // A member on the server only, enrolled now.
        static int NewMember(string firstName, double latitude)
        {
            var id = 700000000 + new Random().Next(99999999);
            Assert.True(Run(() => DbMembers.Instance.SaveMemberAsync(new Member
            {
                MemberId = id, FirstName = firstName, LastName = "Test", LocationLatitude = latitude, LocationLongitude = 38.75,
                EnrolledDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
            }, true)));
            return id;
        }

        static List<T> Items<T>(ListView list) => Invoke(() => (list.ItemsSource as IEnumerable<T>)?.ToList() ?? new List<T>());

        static void Refresh(AdminPage admin, ListView list)
        {
            Invoke(() => list.ItemsSource = null);
            admin.Find<Button>(b => "refresh".Equals(b.CommandParameter) && b.Parent.Parent == list.Parent).Click();
            Wait(() => list.ItemsSource != null && list.IsVisible, 30);
        }

        // A row tap as the platform reports it.
        static void Tap(ListView list, object row) => Invoke(() =>
        {
            var rows = ((IEnumerable<object>)list.ItemsSource).ToList();
            list.NotifyRowTapped(rows.FindIndex(r => r == row || r is MemberRow m && m.MemberId.Equals(row)), null);
        });

        static string Report(int memberId, bool assessed, string noteGuid)
        {
            var guid = Guid.NewGuid().ToString();
            Assert.True(Run(() => DbReportedSymptoms.Instance.SaveReportedSymptomAsync(new ReportedSymptom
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
            var cell = (Element)template.CreateContent();
            cell.Parent = list;
            cell.BindingContext = item;
            return cell;
        }

        // A row's context menu item, on the cell the list's template makes for that row.
        static void Menu(ListView list, object row, string text, string alert = null)
        {
            var mark = Mark();
            Invoke(() =>
            {
            var item = ((IEnumerable<object>)list.ItemsSource).First(r => r == row || r is MemberRow m && m.MemberId.Equals(row));
            ((IMenuItemController)((ViewCell)Cell(list, list.ItemTemplate, item)).ContextActions.First(m => m.Text == text)).Activate();
            });
            if (alert != null) Alerted(mark, alert);
        }
    }
}
