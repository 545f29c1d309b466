/*
 * Drives the More tab through HeadlessHost as a user would. Each test opens the menu or a command
 * page by Shell route, taps entries, and checks what follows: the command pages, a share request,
 * a location update stored on the server, the support form, exit, the map, the admin page, and
 * closing a hosted profile's account. The tests use the enrolled owner from TestSetup.Owner and
 * change shared static state (AppSettings.IsAdminModeEnabled, Device.Position, the interface
 * language), setting some of it back before they end. The menu's entries depend on admin mode and
 * on the active profile, so OpenMenu rebuilds the shell before the menu is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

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

        /// <summary>
        /// Order matters: the tests compare whole arrays or their tails after Skip.
        /// </summary>
        static string[] Entries(MoreMenuPage menu) => HeadlessHost.Invoke(() => menu.MoreMenuItems.Select(m => m.MenuName).ToArray());

        /// <summary>
        /// The row is found by its menu name, not a fixed index, so entries added by admin mode or
        /// a hosted profile don't change which item is tapped; NotifyRowTapped goes through the
        /// ListView's own tap handling, with no cell passed.
        /// </summary>
        static void Tap(MoreMenuPage menu, string name) => HeadlessHost.Invoke(() =>
            menu.Field<ListView>("MoreMenuContainer").NotifyRowTapped(menu.MoreMenuItems.IndexOf(menu.MoreMenuItems.First(m => m.MenuName == name)), null));

        /// <summary>
        /// The GoToAsync task is not awaited here; the wait for a current page of type T stands in
        /// for it. A relative route pushes onto the current tab, and a // route switches tabs.
        /// </summary>
        static T Open<T>(string route) where T : Page
        {
            HeadlessHost.Invoke(() => Shell.Current.GoToAsync(route));
            return TestSetup.WaitForPage<T>();
        }

        /// <summary>
        /// Fires the view's first tap recognizer; First throws if the view has none.
        /// </summary>
        static void TapGesture(View view) => HeadlessHost.Invoke(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        [Fact]
        public void MenuListsItsEntriesForTheProfileAndEachDoesItsAction()
        {
            // Admin mode off gives the seven ordinary entries checked next.
            var owner = TestSetup.Owner;
            AppSettings.IsAdminModeEnabled = false;
            var menu = OpenMenu();
            Assert.Equal(new[] { "about", "device", "glossary", "share", "support", "location", "exit" }, Entries(menu));

            // Each of these opens MoreCmdsPage with the entry's name as its navigation parameter;
            // the menu is opened again after each because the tap left it.
            foreach (var cmd in new[] { "about", "device", "glossary" })
            {
                Tap(menu, cmd);
                var page = TestSetup.WaitForPage<MoreCmdsPage>();
                Assert.Equal(cmd, HeadlessHost.Invoke(() => page.NavigationParameter));
                menu = Open<MoreMenuPage>("//MoreMenuPage");
            }

            // Device.Opened records what the app asked the platform to open; clearing it lets the
            // share check see only this tap.
            Xamarin.Essentials.Device.Opened.Clear();
            Tap(menu, "share");
            Assert.True(HeadlessHost.WaitFor(() => Xamarin.Essentials.Device.Opened.Any(o => o.StartsWith("share:") && o.Contains("lorveza.com.ths"))));

            // The location goes to the member's record on the server, under the please-wait modal.
            var modals = new List<string>();
            // Records the title of every modal pushed from here on, null for any that is not a
            // PleaseWaitModalPage, so the location update can be shown to run under the wait
            // modal.
            HeadlessHost.Invoke(() => Application.Current.ModalPushed += (s, e) => modals.Add((e.Modal as PleaseWaitModalPage)?.MessageTitle));
            // The altitude is set but only latitude and longitude come back from the server,
            // compared to four decimal places.
            Xamarin.Essentials.Device.Position = new Xamarin.Essentials.Location(8.5501, 39.2702, 1712) { Accuracy = 10 };
            Tap(menu, "location");
            TestSetup.WaitForAlert("Your location has been updated.");
            Assert.Contains("Updating location", modals);
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner.MemberId));
            Assert.Equal(8.5501, onServer.LocationLatitude, 4);
            Assert.Equal(39.2702, onServer.LocationLongitude, 4);

            Tap(menu, "support");
            var support = TestSetup.WaitForPage<TechSupportPage>();
            // The support page gets the active member's id as its navigation parameter.
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => support.NavigatedMemberId));

            menu = Open<MoreMenuPage>("//MoreMenuPage");
            // Cleared first so only this tap can set it; the log line starting "[exit]" shows the
            // app's own exit path ran.
            HeadlessHost.ExitRequested = false;
            Tap(menu, "exit");
            Assert.True(HeadlessHost.ExitRequested && TestSetup.Log().Any(l => l.StartsWith("[exit]")));

            // Admin mode adds the map and the admin dashboard after "exit".
            AppSettings.IsAdminModeEnabled = true;
            menu = OpenMenu();
            // Admin mode adds two entries: Skip(6) drops the six before "exit", leaving exit, maps
            // and admin.
            Assert.Equal(new[] { "exit", "maps", "admin" }, Entries(menu).Skip(6));
            Tap(menu, "maps");
            TestSetup.WaitForPage<MapPage>();
            menu = Open<MoreMenuPage>("//MoreMenuPage");
            Tap(menu, "admin");
            // The admin page may be current itself or be the parent of the current page, so both
            // are checked by type name.
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage?.GetType().Name == "AdminPage" || HeadlessHost.CurrentPage?.Parent?.GetType().Name == "AdminPage"));
            AppSettings.IsAdminModeEnabled = false;

            // A profile hosted by the owner can close its account on this device: then the owner is back.
            var hosted = TestSetup.NewMember(new AddedMember { HostMemberId = owner.MemberId, FirstName = "Lensa", SecondName = "Abebe", LastName = "Tola", PreferredLanguage = owner.PreferredLanguage });
            // Saving the hosted member locally and switching to it gives a profile whose menu
            // offers "close".
            HeadlessHost.Run(async () =>
            {
                await DbLocalAddedMembers.Instance.SaveItemAsync(hosted);
                await Profile.ChangeToUser(hosted);
            });
            menu = OpenMenu();
            // For a hosted profile "close" sits between "location" and "exit"; Skip(5) drops the
            // five entries before "location".
            Assert.Equal(new[] { "location", "close", "exit" }, Entries(menu).Skip(5));
            // Kept so the wait below can tell a new shell replaced this one.
            var shell = HeadlessHost.Invoke(() => Application.Current.MainPage);
            Tap(menu, "close");
            // The owner's profile comes back with a new shell on its home page.
            Assert.True(HeadlessHost.WaitFor(() => Application.Current.MainPage != shell && HeadlessHost.CurrentPage is HomePage));
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));
            // Closing removes the hosted profile from the device and leaves the owner a message
            // saying its access was removed.
            Assert.Null(TestSetup.Local(hosted.MemberId));
            var messages = HeadlessHost.Run(() => DbLocalMessages.Instance.GetAllItemsAsync());
            Assert.Contains(messages, m => m.MemberIdTo == owner.MemberId && m.MessageBody.Contains("Lensa Abebe Tola's Account access was removed"));
        }

        [Fact]
        public void MoreCmdsPageShowsAboutDeviceAndASortableGlossary()
        {
            // Reading Owner only ensures an owner is enrolled; the value is not used.
            TestSetup.Owner.ToString();
            Xamarin.Essentials.Device.Opened.Clear();
            var about = Open<MoreCmdsPage>("MoreCmdsPage?cmd=about");
            // The install time is kept in UTC and shown in local time, as month name, day, two
            // spaces, year.
            var installed = AppSettings.DateTimeAppInstalled.ToLocalTime();
            Assert.Contains(installed.ToString("MMMM d  yyyy"), about.Field<Span>("AppInstalledAtLabel").Text);
            // The button and the tappable label each open a link through the platform; the wait
            // expects both a web link and a mail link.
            about.Field<Grid>("ContainerForAppAbout").Find<Button>(b => true).Click();
            TapGesture(about.Field<Grid>("ContainerForAppAbout").Find<Label>(l => l.GestureRecognizers.Count > 0));
            Assert.True(HeadlessHost.WaitFor(() => Xamarin.Essentials.Device.Opened.Contains("https://www.example.org") && Xamarin.Essentials.Device.Opened.Contains("mailto:support@example.org")));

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
            finally
            {
                HeadlessHost.Invoke(() => App.Instance.SetUiLanguage(false, "en"));
            }

            Open<MoreMenuPage>("//MoreMenuPage");
            var device = Open<MoreCmdsPage>("MoreCmdsPage?cmd=device");
            Assert.Equal(App.DeviceOsAndVer, device.Field<Label>("DeviceOperatingSystem").Text);
            Assert.Equal(App.DeviceModel, device.Field<Label>("DeviceModel").Text);
            Assert.Contains(App.DisplayRes, device.Field<Label>("DeviceDisplaySize").Text);
            Assert.EndsWith("MB", device.Field<Span>("DeviceMemoryUsage").Text);

            Open<MoreMenuPage>("//MoreMenuPage");
            // A tip seen before (the menu's glossary entry may have shown it) is shown again.
            HeadlessHost.Run(() => Tips.TipMessage.Restore(false));
            var glossary = Open<MoreCmdsPage>("MoreCmdsPage?cmd=glossary");
            var list = glossary.Field<CollectionView>("GlossaryCollectionView");
            List<WordPairs> Words() => HeadlessHost.Invoke(() => ((IEnumerable<WordPairs>)list.ItemsSource)?.ToList());
            // Compares each neighbouring pair in the current culture, so for items a, b, c it
            // checks a ≤ b and b ≤ c; an empty or single-item list counts as sorted.
            bool SortedBy(Func<WordPairs, string> column) =>
                Words().Zip(Words().Skip(1), (a, b) => string.Compare(column(a), column(b), StringComparison.CurrentCulture) <= 0).All(x => x);
            Assert.True(HeadlessHost.WaitFor(() => Words()?.Count > 1));
            Assert.True(SortedBy(w => w.OromoWord));
            // Tapping the English header sorts by English, and the check requires that order to
            // leave the Oromo column unsorted; the Oromo header then sorts back.
            TapGesture(glossary.Field<Grid>("ContainerForGlossary").Find<Label>(l => l.FormattedText?.Spans[0].Text == "English"));
            Assert.True(SortedBy(w => w.EnglishWord) && !SortedBy(w => w.OromoWord));
            TapGesture(glossary.Field<Grid>("ContainerForGlossary").Find<Label>(l => l.FormattedText?.Spans[0].Text.Contains("Oromo") == true));
            Assert.True(SortedBy(w => w.OromoWord) && !SortedBy(w => w.EnglishWord));
            // The sorting tip shows on the first visit only: on the next, the page's own record of
            // its answer (not shown) replaces a mark set before it asks.
            Assert.True(HeadlessHost.WaitFor(() => glossary.Field<bool>("isTipShown"), 5));
            Open<MoreMenuPage>("//MoreMenuPage");
            glossary = Open<MoreCmdsPage>("MoreCmdsPage?cmd=glossary");
            // The flag is set by reflection as if a mark had been made before the page asks; the
            // wait then expects the page's own answer to clear it within ten seconds.
            HeadlessHost.Invoke(() => typeof(MoreCmdsPage).GetField("isTipShown", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(glossary, true));
            Assert.True(HeadlessHost.WaitFor(() => !glossary.Field<bool>("isTipShown"), 10));
        }

        static TechSupportPage OpenSupport(int memberId) => Open<TechSupportPage>($"TechSupportPage?memberId={memberId}");

        /// <summary>
        /// Radio buttons are found by their CustomTag value, not by text, so the choice doesn't
        /// depend on the shown language.
        /// </summary>
        static void Choose(TechSupportPage page, string tag) =>
            HeadlessHost.Invoke(() => page.Find<RadioButton>(r => (string)r.GetValue(CustomTag.TagProperty) == tag).IsChecked = true);

        /// <summary>
        /// Found by its English text, so the page must be shown in English.
        /// </summary>
        static void Submit(TechSupportPage page) => page.Find<Button>(b => b.Text == "Submit").Click();

        [Fact]
        public void SupportRequestsReachTheDeskOnceEach()
        {
            var owner = TestSetup.Owner;
            AppSettings.IsAdminModeEnabled = true;
            // The desk is told the member's name as the server has it.
            var member = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner.MemberId));
            // A title saved on the server must appear at the start of the request text, which
            // shows the desk gets the name from the server record.
            member.Title = "Ato";
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(member)));
            var name = $"Ato {member.FirstName} {member.SecondName}";
            List<Message> Requests() => HeadlessHost.Run(() => DbMessages.Instance.GetSupportRequestsAsync(owner.MemberId));
            // Each refused submit below is checked against this count, so none may send anything.
            var before = Requests().Count;

            // A required field left out is refused before anything is sent.
            var page = OpenSupport(owner.MemberId);
            Choose(page, "HealthCenterChange");
            Submit(page);
            TestSetup.WaitForAlert("Please enter 6-digit code for your new Health Center.");
            Choose(page, "PersonalDetailAmendment");
            TestSetup.Type(page, ("AmendmentSummary", "short"));
            Submit(page);
            TestSetup.WaitForAlert("Amendment info is too short.");
            Choose(page, "WindowsLicensing");
            Submit(page);
            TestSetup.WaitForAlert("Please choose a Health Center for which a License is requested.");
            Assert.Equal(before, Requests().Count);

            // Each row gives the radio tag, the message type and subject expected, and the input
            // the request needs; ClinicalAccess needs none, so its fill is null.
            var kinds = new (string tag, int type, string subject, Action<TechSupportPage> fill)[]
            {
                ("WindowsLicensing", 100, "RequestWindowsLicensing", p => HeadlessHost.Invoke(() => p.Field<Picker>("HealthCenter").SelectedIndex = 0)),
                ("ClinicalAccess", 200, "RequestClinicalAccess", null),
                ("HealthCenterChange", 101, "RequestHealthCenterChange", p => TestSetup.Type(p, ("ForwardingHealthCenterCode", "100200"))),
                ("PersonalDetailAmendment", 103, "RequestPersonalDetailAmend", p => TestSetup.Type(p, ("AmendmentSummary", "second name is Kebede"))),
                ("RequestForGeneralSupport", 104, "RequestForGeneralSupport", p => TestSetup.Type(p, ("GeneralSupportSummary", "the app is slow"))),
            };
            foreach (var (tag, type, subject, fill) in kinds)
            {
                page = OpenSupport(owner.MemberId);
                // The licensing request reads the picker's first centre, so the list must be
                // loaded before choosing.
                Assert.True(HeadlessHost.WaitFor(() => page.Field<Picker>("HealthCenter").ItemsSource?.Count > 0));
                Choose(page, tag);
                fill?.Invoke(page);
                Submit(page);
                // A successful submit returns to the menu; Single per type shows each kind was
                // stored exactly once.
                TestSetup.WaitForPage<MoreMenuPage>();
                var sent = Assert.Single(Requests(), m => m.MessageType == type);
                Assert.Equal(subject, sent.MessageSubject);
                Assert.Equal(300000000, sent.MemberIdTo);
                Assert.StartsWith($"{name} (member ID: {owner.MemberId}) requested for ", sent.MessageBody);
                // Licensing carries the device id and the chosen centre's text, with the centre's
                // bracketed code as the number; every other kind carries "memberId-type", e.g.
                // member 1001 and type 104 give "1001-104".
                if (type == 100)
                {
                    var center = HeadlessHost.Invoke(() => page.Field<Picker>("HealthCenter").Items[0]);
                    Assert.Equal((DeviceServices.DeviceId, center), (sent.MessageCmdParamStr, sent.MessageCmdExtraStr));
                    Assert.Contains($"[{sent.MessageCmdParamInt}]", center);
                }
                else
                    Assert.Equal($"{owner.MemberId}-{type}", sent.MessageCmdParamStr);
            }
            var sentMessages = Requests();
            // The typed centre code ends up as the number, while the free-text summaries end up in
            // the extra string.
            Assert.Equal(100200, sentMessages.Single(m => m.MessageType == 101).MessageCmdParamInt);
            Assert.Equal("second name is Kebede", sentMessages.Single(m => m.MessageType == 103).MessageCmdExtraStr);
            Assert.Equal("the app is slow", sentMessages.Single(m => m.MessageType == 104).MessageCmdExtraStr);

            // A second request of a kind still pending is refused.
            page = OpenSupport(owner.MemberId);
            Choose(page, "ClinicalAccess");
            Submit(page);
            TestSetup.WaitForAlert("There is a similar Support Request pending");
            Assert.Equal(before + kinds.Length, Requests().Count);
            AppSettings.IsAdminModeEnabled = false;
        }

        [Fact]
        public void MapShowsThePositionWithItsPinsOnce()
        {
            TestSetup.Owner.ToString();
            Xamarin.Essentials.Device.Position = new Xamarin.Essentials.Location(8.6001, 39.3002, 1712) { Accuracy = 10 };
            var map = Open<MapPage>("MapPage");
            var pins = map.Field<Xamarin.Forms.Maps.Map>("MyMap").Pins;
            // One of the three pins is labelled "current" and sits at the position set above; the
            // other two are not checked.
            Assert.True(HeadlessHost.WaitFor(() => pins.Count == 3));
            var current = HeadlessHost.Invoke(() => pins.Single(p => p.Label == "current").Position);
            Assert.Equal((8.6001, 39.3002), (current.Latitude, current.Longitude));
            // A page pushed on top and popped again: the map appears a second time while the pop
            // runs (the phone's position is at hand at once), and keeps its three pins.
            Open<MoreCmdsPage>("MoreCmdsPage?cmd=about");
            // Run waits for the pop to finish; the same MapPage instance must be current again
            // with its pin count unchanged, so appearing a second time adds no pins.
            HeadlessHost.Run(() => Shell.Current.GoToAsync(".."));
            Assert.Same(map, HeadlessHost.CurrentPage);
            Assert.Equal(3, HeadlessHost.Invoke(() => pins.Count));
        }
    }
}
