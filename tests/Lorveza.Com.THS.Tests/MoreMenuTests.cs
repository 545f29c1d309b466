using System;
using System.Collections.Generic;
using System.Linq;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;
using Essentials = Xamarin.Essentials;

namespace Lorveza.Com.THS.Tests
{
    public class MoreMenuTests
    {
        /// <summary>A new shell (as a profile switch makes it), then the More tab.</summary>
        static MoreMenuPage OpenMenu()
        {
            HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
            TestSetup.WaitForPage<HomePage>();
            HeadlessHost.Invoke(() => Shell.Current.GoToAsync("//MoreMenuPage"));
            return TestSetup.WaitForPage<MoreMenuPage>();
        }

        static string[] Entries(MoreMenuPage menu) => HeadlessHost.Invoke(() => menu.MoreMenuItems.Select(m => m.MenuName).ToArray());

        static void Tap(MoreMenuPage menu, string name) => HeadlessHost.Invoke(() =>
            menu.Field<ListView>("MoreMenuContainer").NotifyRowTapped(menu.MoreMenuItems.IndexOf(menu.MoreMenuItems.First(m => m.MenuName == name)), null));

        static T Open<T>(string route) where T : Page
        {
            HeadlessHost.Invoke(() => Shell.Current.GoToAsync(route));
            return TestSetup.WaitForPage<T>();
        }

        static bool Logged(string text) { lock (HeadlessHost.Log) return HeadlessHost.Log.Any(l => l.Contains(text)); }

        static void TapGesture(View view) => HeadlessHost.Invoke(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        [Fact]
        public void MenuListsItsEntriesForTheProfileAndEachDoesItsAction()
        {
            var owner = TestSetup.Owner;
            AppSettings.IsAdminModeEnabled = false;
            var menu = OpenMenu();
            Assert.Equal(new[] { "about", "device", "glossary", "share", "support", "location", "exit" }, Entries(menu));

            foreach (var cmd in new[] { "about", "device", "glossary" })
            {
                Tap(menu, cmd);
                var page = TestSetup.WaitForPage<MoreCmdsPage>();
                Assert.Equal(cmd, HeadlessHost.Invoke(() => page.NavigationParameter));
                menu = Open<MoreMenuPage>("//MoreMenuPage");
            }

            Essentials.Device.Opened.Clear();
            Tap(menu, "share");
            Assert.True(HeadlessHost.WaitFor(() => Essentials.Device.Opened.Any(o => o.StartsWith("share:") && o.Contains("lorveza.com.ths"))));

            // The location goes to the member's record on the server, under the please-wait modal.
            var modals = new List<string>();
            HeadlessHost.Invoke(() => Application.Current.ModalPushed += (s, e) => modals.Add((e.Modal as PleaseWaitModalPage)?.MessageTitle));
            Essentials.Device.Position = new Essentials.Location(8.5501, 39.2702, 1712) { Accuracy = 10 };
            Tap(menu, "location");
            Assert.True(HeadlessHost.WaitFor(() => Logged("Your location has been updated.")));
            Assert.Contains("Updating location", modals);
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner.MemberId));
            Assert.Equal(8.5501, onServer.LocationLatitude, 4);
            Assert.Equal(39.2702, onServer.LocationLongitude, 4);

            // UWP's "permission" entry: the member's flags are read from the server and told.
            onServer.PermissionFlags |= (long)PermissionFlag.IsClinician;
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(onServer)));
            HeadlessHost.Invoke(() => menu.MoreMenuItems.Add(new MoreMenu { MenuName = "permission" }));
            Tap(menu, "permission");
            Assert.True(HeadlessHost.WaitFor(() => Logged("CLINICIAN access permission. Please use")));
            Assert.True(App.IsClinician && !App.IsClinicianPlus);

            Tap(menu, "support");
            var support = TestSetup.WaitForPage<TechSupportPage>();
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => support.NavigatedMemberId));

            menu = Open<MoreMenuPage>("//MoreMenuPage");
            HeadlessHost.ExitRequested = false;
            Tap(menu, "exit");
            Assert.True(HeadlessHost.ExitRequested && Logged("[exit]"));

            // Admin mode adds the map and the admin dashboard after "exit".
            AppSettings.IsAdminModeEnabled = true;
            menu = OpenMenu();
            Assert.Equal(new[] { "exit", "maps", "admin" }, Entries(menu).Skip(6));
            Tap(menu, "maps");
            TestSetup.WaitForPage<MapPage>();
            menu = Open<MoreMenuPage>("//MoreMenuPage");
            Tap(menu, "admin");
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage?.GetType().Name == "AdminPage" || HeadlessHost.CurrentPage?.Parent?.GetType().Name == "AdminPage"));
            AppSettings.IsAdminModeEnabled = false;

            // A profile hosted by the owner can close its account on this device: then the owner is back.
            var hosted = new AddedMember { MemberId = new Random().Next(300000001, 999999999), HostMemberId = owner.MemberId, FirstName = "Lensa", SecondName = "Abebe", LastName = "Tola", PreferredLanguage = owner.PreferredLanguage };
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(hosted, true)));
            HeadlessHost.Run(async () => { await DbLocalAddedMembers.Instance.SaveItemAsync(hosted); await Profile.ChangeToUser(hosted); });
            menu = OpenMenu();
            Assert.Equal(new[] { "location", "close", "exit" }, Entries(menu).Skip(5));
            var shell = HeadlessHost.Invoke(() => Application.Current.MainPage);
            Tap(menu, "close");
            // The owner's profile comes back with a new shell on its home page.
            Assert.True(HeadlessHost.WaitFor(() => Application.Current.MainPage != shell && HeadlessHost.CurrentPage is HomePage));
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));
            Assert.Null(HeadlessHost.Run(() => DbLocalAddedMembers.Instance.GetItemByIdAsync(hosted.MemberId)));
            var messages = HeadlessHost.Run(() => DbLocalMessages.Instance.GetAllItemsAsync());
            Assert.Contains(messages, m => m.MemberIdTo == owner.MemberId && m.MessageBody.Contains("Lensa Abebe Tola's Account access was removed"));
        }

        [Fact]
        public void MoreCmdsPageShowsAboutDeviceAndASortableGlossary()
        {
            TestSetup.Owner.ToString();
            Essentials.Device.Opened.Clear();
            AppSettings.AppRunTimesCount = 5;
            var about = Open<MoreCmdsPage>("MoreCmdsPage?cmd=about");
            Assert.Equal("This app has been run 5 times.", about.Field<Span>("AppRunTimesCountLabel").Text);
            var installed = AppSettings.DateTimeAppInstalled.ToLocalTime();
            Assert.Contains(installed.ToString("MMMM d  yyyy"), about.Field<Span>("AppInstalledAtLabel").Text);
            about.Field<Grid>("ContainerForAppAbout").Find<Button>(b => true).Click();
            TapGesture(about.Field<Grid>("ContainerForAppAbout").Find<Label>(l => l.GestureRecognizers.Count > 0));
            Assert.True(HeadlessHost.WaitFor(() => Essentials.Device.Opened.Contains("https://www.example.org") && Essentials.Device.Opened.Contains("mailto:support@example.org")));

            // In Amharic the install date is in the Ethiopian calendar.
            HeadlessHost.Invoke(() => App.Instance.SetUiLanguage(false, "am"));
            try
            {
                Open<MoreMenuPage>("//MoreMenuPage");
                about = Open<MoreCmdsPage>("MoreCmdsPage?cmd=about");
                var text = about.Field<Span>("AppInstalledAtLabel").Text;
                // The Ethiopian year begins in September, seven or eight years behind.
                Assert.Contains((installed.Year - (installed.Month > 9 || installed.Month == 9 && installed.Day > 11 ? 7 : 8)).ToString(), text);
                Assert.DoesNotContain(installed.ToString("MMMM"), text);
            }
            finally { HeadlessHost.Invoke(() => App.Instance.SetUiLanguage(false, "en")); }

            Open<MoreMenuPage>("//MoreMenuPage");
            var device = Open<MoreCmdsPage>("MoreCmdsPage?cmd=device");
            Assert.Equal(App.DeviceOsAndVer, device.Field<Label>("DeviceOperatingSystem").Text);
            Assert.Equal(App.DeviceModel, device.Field<Label>("DeviceModel").Text);
            Assert.Contains(App.DisplayRes, device.Field<Label>("DeviceDisplaySize").Text);
            Assert.EndsWith("MB", device.Field<Span>("DeviceMemoryUsage").Text);
            Assert.Equal(DeviceServices.PhoneNumber, device.Field<Label>("TelephoneNumber").Text);
            Assert.Equal("Stand-in", device.Field<Label>("MobileServiceProvider").Text);
            Assert.Equal("127.0.0.1", device.Field<Label>("IpAddress").Text);

            Open<MoreMenuPage>("//MoreMenuPage");
            // A tip seen before (the menu's glossary entry may have shown it) is shown again.
            HeadlessHost.Run(() => Tips.TipMessage.Restore(false));
            var glossary = Open<MoreCmdsPage>("MoreCmdsPage?cmd=glossary");
            var list = glossary.Field<CollectionView>("GlossaryCollectionView");
            List<WordPairs> Words() => HeadlessHost.Invoke(() => ((IEnumerable<WordPairs>)list.ItemsSource)?.ToList());
            bool SortedBy(Func<WordPairs, string> column) =>
                Words().Zip(Words().Skip(1), (a, b) => string.Compare(column(a), column(b), StringComparison.CurrentCulture) <= 0).All(x => x);
            Assert.True(HeadlessHost.WaitFor(() => Words()?.Count > 1));
            Assert.True(SortedBy(w => w.OromoWord));
            TapGesture(glossary.Field<Grid>("ContainerForGlossary").Find<Label>(l => l.FormattedText?.Spans[0].Text == "English"));
            Assert.True(SortedBy(w => w.EnglishWord) && !SortedBy(w => w.OromoWord));
            TapGesture(glossary.Field<Grid>("ContainerForGlossary").Find<Label>(l => l.FormattedText?.Spans[0].Text.Contains("Oromo") == true));
            Assert.True(SortedBy(w => w.OromoWord) && !SortedBy(w => w.EnglishWord));
            // The sorting tip shows on the first visit only.
            Assert.True(HeadlessHost.WaitFor(() => glossary.Field<bool>("isTipShown"), 5));
            Open<MoreMenuPage>("//MoreMenuPage");
            glossary = Open<MoreCmdsPage>("MoreCmdsPage?cmd=glossary");
            HeadlessHost.WaitFor(() => false, 3);
            Assert.False(glossary.Field<bool>("isTipShown"));
        }

        static TechSupportPage OpenSupport(int memberId) => Open<TechSupportPage>($"TechSupportPage?memberId={memberId}");

        static void Choose(TechSupportPage page, string tag) =>
            HeadlessHost.Invoke(() => page.Find<RadioButton>(r => (string)r.GetValue(CustomTag.TagProperty) == tag).IsChecked = true);

        static void Submit(TechSupportPage page) => page.Find<Button>(b => b.Text == "Submit").Click();

        [Fact]
        public void SupportRequestsReachTheDeskOnceEach()
        {
            var owner = TestSetup.Owner;
            AppSettings.IsAdminModeEnabled = true;
            // The desk is told the member's name as the server has it.
            var member = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner.MemberId));
            member.Title = "Ato";
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(member)));
            var name = $"Ato {member.FirstName} {member.SecondName}";
            List<Message> Requests() => HeadlessHost.Run(() => DbMessages.Instance.GetSupportRequestsAsync(owner.MemberId));
            var before = Requests().Count;

            // A required field left out is refused before anything is sent.
            var page = OpenSupport(owner.MemberId);
            Choose(page, "HealthCenterChange");
            Submit(page);
            Assert.True(HeadlessHost.WaitFor(() => Logged("Please enter 6-digit code for your new Health Center.")));
            Choose(page, "PersonalDetailAmendment");
            TestSetup.Type(page, ("AmendmentSummary", "short"));
            Submit(page);
            Assert.True(HeadlessHost.WaitFor(() => Logged("Amendment info is too short.")));
            Choose(page, "WindowsLicensing");
            Submit(page);
            Assert.True(HeadlessHost.WaitFor(() => Logged("Please choose a Health Center for which a License is requested.")));
            Assert.Equal(before, Requests().Count);

            var kinds = new (string tag, int type, string subject, Action<TechSupportPage> fill)[]
            {
                ("WindowsLicensing", 100, "RequestWindowsLicensing", p => HeadlessHost.Invoke(() => p.Field<Picker>("HealthCenter").SelectedIndex = 0)),
                ("ClinicalAccess", 200, "RequestClinicalAccess", null),
                ("ClinicalPlusAccess", 201, "RequestClinicalPlusAccess", null),
                ("HealthCenterChange", 101, "RequestHealthCenterChange", p => TestSetup.Type(p, ("ForwardingHealthCenterCode", "100200"))),
                ("PersonalDetailAmendment", 103, "RequestPersonalDetailAmend", p => TestSetup.Type(p, ("AmendmentSummary", "second name is Kebede"))),
                ("AccountUpgrade", 996, "RequestToUpgradeAccount", null),
                ("AccountClosure", 998, "RequestToCloseAccount", null),
                ("RequestForGeneralSupport", 104, "RequestForGeneralSupport", p => TestSetup.Type(p, ("GeneralSupportSummary", "the app is slow"))),
            };
            foreach (var (tag, type, subject, fill) in kinds)
            {
                page = OpenSupport(owner.MemberId);
                Assert.True(HeadlessHost.WaitFor(() => page.Field<Picker>("HealthCenter").ItemsSource?.Count > 0));
                Choose(page, tag);
                fill?.Invoke(page);
                Submit(page);
                TestSetup.WaitForPage<MoreMenuPage>();
                var sent = Assert.Single(Requests(), m => m.MessageType == type);
                Assert.Equal(subject, sent.MessageSubject);
                Assert.Equal(300000000, sent.MemberIdTo);
                Assert.StartsWith($"{name} (member ID: {owner.MemberId}) requested for ", sent.MessageBody);
                if (type == 100)
                {
                    var centre = HeadlessHost.Invoke(() => page.Field<Picker>("HealthCenter").Items[0]);
                    Assert.Equal((DeviceServices.DeviceId, centre), (sent.MessageCmdParamStr, sent.MessageCmdExtraStr));
                    Assert.Contains($"[{sent.MessageCmdParamInt}]", centre);
                }
                else
                    Assert.Equal($"{owner.MemberId}-{type}", sent.MessageCmdParamStr);
            }
            var sentMessages = Requests();
            Assert.Equal(100200, sentMessages.Single(m => m.MessageType == 101).MessageCmdParamInt);
            Assert.Equal("second name is Kebede", sentMessages.Single(m => m.MessageType == 103).MessageCmdExtraStr);
            Assert.Equal("the app is slow", sentMessages.Single(m => m.MessageType == 104).MessageCmdExtraStr);

            // A second request of a kind still pending is refused.
            page = OpenSupport(owner.MemberId);
            Choose(page, "ClinicalAccess");
            Submit(page);
            Assert.True(HeadlessHost.WaitFor(() => Logged("There is a similar Support Request pending")));
            Assert.Equal(before + kinds.Length, Requests().Count);
            AppSettings.IsAdminModeEnabled = false;
        }

        [Fact]
        public void MapShowsThePositionWithItsPinsOnce()
        {
            TestSetup.Owner.ToString();
            Essentials.Device.Position = new Essentials.Location(8.6001, 39.3002, 1712) { Accuracy = 10 };
            var map = Open<MapPage>("MapPage");
            var pins = map.Field<Xamarin.Forms.Maps.Map>("MyMap").Pins;
            Assert.True(HeadlessHost.WaitFor(() => pins.Count == 3));
            var current = HeadlessHost.Invoke(() => pins.Single(p => p.Label == "current").Position);
            Assert.Equal((8.6001, 39.3002), (current.Latitude, current.Longitude));
            // A page pushed on top and popped again: the map appears a second time.
            Open<MoreCmdsPage>("MoreCmdsPage?cmd=about");
            Open<MapPage>("..");
            HeadlessHost.WaitFor(() => false, 1);
            Assert.Equal(3, HeadlessHost.Invoke(() => pins.Count));
        }

        [Fact]
        public void PleaseWaitShowsItsMessagesAndDismisses()
        {
            TestSetup.Owner.ToString();
            HeadlessHost.Run(() => PleaseWait.Start("Saving", "It takes a moment.", true));
            var modal = TestSetup.WaitForPage<PleaseWaitModalPage>();
            Assert.NotNull(modal.Find<Label>(l => l.Text == "Saving"));
            Assert.NotNull(modal.Find<Label>(l => l.Text == "It takes a moment."));
            Assert.True(TestSetup.IsShown(modal, "DismissButton"));
            modal.Field<Button>("DismissButton").Click();
            Assert.True(HeadlessHost.WaitFor(() => !(HeadlessHost.CurrentPage is PleaseWaitModalPage)));
        }
    }
}
