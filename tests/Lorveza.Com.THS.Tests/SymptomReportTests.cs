/*
 * Exercises symptom reporting and the app's timer work end to end, through the headless host and
 * the test server. Ready enrols or restores the owner, seeds the symptom catalogue and lands on
 * HomePage. Open, Submit and LastReport then move through SymptomReportPage, wait for the result
 * alert and read the stored report back from the server. The timer tests zero the App countdown
 * fields so the tick runs its message, version or update check at once, then read the modal banner
 * it shows. Messages posted and version changes are undone in finally blocks, so later tests'
 * timers find nothing left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    /// <summary>
    /// Tests run one at a time, as TestSetup turns off test parallelisation, and they share the
    /// host, the app's statics and the server.
    /// </summary>
    public class SymptomReportTests
    {
        /// <summary>
        /// An enrolled owner on HomePage, with the symptom catalogue on the server as AdminPage's
        /// "initialise clinical database" puts it there.
        /// </summary>
        static (AddedMember owner, HomePage home) Ready()
        {
            // On the first call Owner enrols through EnrolPage; after that it restores or restarts
            // onto HomePage, so the owner is the active profile either way.
            var owner = TestSetup.Owner;
            // Init must succeed, because SymptomReportPage later loads its checklist from these
            // server symptoms.
            Assert.True(HeadlessHost.Run(() => ClinicalSymptoms.Init()));
            // WaitForPage below also waits until this HomePage has joined the one-second tick, so
            // the page returned has fully appeared.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//HomePage"));
            return (owner, TestSetup.WaitForPage<HomePage>());
        }

        /// <summary>Opens SymptomReportPage with one of HomePage's daily buttons (ranking as text) or the emergency tap (null).</summary>
        static SymptomReportPage Open(HomePage home, string ranking)
        {
            // A null ranking means the emergency path, which is a tap on a span rather than a
            // button.
            if (ranking == null)
                HeadlessHost.Invoke(() =>
                {
                    // The label is found by its spans, not by name; the == true turns the null
                    // from a label without FormattedText into false.
                    var label = home.Find<Label>(l => l.FormattedText?.Spans.Any(s => s.GestureRecognizers.Count > 0) == true);
                    // The same test picks the span, and its first recognizer is cast to a tap
                    // recognizer, which throws if it is another kind.
                    var span = label.FormattedText.Spans.First(s => s.GestureRecognizers.Count > 0);
                    ((TapGestureRecognizer)span.GestureRecognizers[0]).SendTapped(label);
                });
            else
                home.Field<StackLayout>("DailyReportPanel").Find<Button>(b => (string)b.CommandParameter == ranking).Click();
            var page = TestSetup.WaitForPage<SymptomReportPage>();
            // Ready once the button shows and the checklist has loaded behind it.
            Assert.True(HeadlessHost.WaitFor(() => page.Field<Button>("SymptomReportButton").IsVisible && page.BindingContext is List<ClinicalSymptom>), "report page not ready");
            return page;
        }

        /// <summary>
        /// Pops one level of Shell navigation, from the report page back to HomePage.
        /// </summary>
        static void Back() => HeadlessHost.Run(() => Shell.Current.GoToAsync(".."));

        /// <summary>The checklist's rows as the list view's renderer makes them: one check box a symptom.</summary>
        static List<CheckBox> CheckBoxes(SymptomReportPage page) => HeadlessHost.Invoke(() =>
        {
            // Takes the page's first ListView. TemplatedItems holds the cells in item order, so
            // box i belongs to symptom i of the binding context; the cast throws if a row is not a
            // ViewCell.
            var list = page.Find<ListView>(l => true);
            return Enumerable.Range(0, list.TemplatedItems.Count).Select(i => ((ViewCell)list.TemplatedItems[i]).View.Find<CheckBox>(c => true)).ToList();
        });

        /// <summary>Sends the report and waits for the alert with the given title.</summary>
        static void Submit(SymptomReportPage page, string alertTitle)
        {
            // Marking before the click keeps alerts from earlier sends out of the match, so a
            // repeated title such as the success alert counts only for this send.
            var mark = TestSetup.Mark();
            page.Field<Button>("SymptomReportButton").Click();
            // The host prints an alert as "[alert] title | …", so the title is matched as the
            // prefix up to the bar.
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.Alerts(mark).Any(l => l.StartsWith($"[alert] {alertTitle} |"))), $"no alert {alertTitle}");
        }

        /// <summary>
        /// The report with the highest Id is taken as the one just sent.
        /// </summary>
        static ReportedSymptom LastReport(AddedMember owner) =>
            HeadlessHost.Run(() => DbReportedSymptoms.Instance.GetReportedAllSymptomsByMemberIdAsync(owner.MemberId)).OrderBy(r => r.Id).Last();

        [Fact]
        public void FeelingAlrightIsSentAndTheOtherButtonsOpenTheChecklistWithTheirRanking()
        {
            // A phone in East Africa Time (UTC+3).
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing the cache makes TimeZoneInfo.Local read the zone again; the
            // finally block restores both even when an assertion fails.
            Environment.SetEnvironmentVariable("TZ", "Africa/Addis_Ababa");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var (owner, home) = Ready();

                // Ranking "1" is the feeling-alright button: no checklist is shown, and the report
                // is sent as it is.
                var page = Open(home, "1");
                Assert.True(TestSetup.IsShown(page, "NoCheckListFrame"));
                Assert.False(TestSetup.IsShown(page, "CheckListViewFrame"));
                Submit(page, AppStrings.ReportSendSucceeded);
                TestSetup.WaitForPage<HomePage>();
                var report = LastReport(owner);
                Assert.Equal(1, report.SymptomRanking);
                // Each checklist character stands for one symptom, and 1 marks a ticked one; this
                // report ticks none, so no "1" appears.
                Assert.DoesNotContain("1", report.SymptomCheckList);
                // The stored id is the MD5Hash extension of the member id, not the id itself.
                Assert.Equal(owner.MemberId.MD5Hash(), report.AnonymizedId);

                // The "since last report" panel shows the report in its colour, also after the app's
                // next start, when the profile comes from the local table.
                TestSetup.Restart();
                home = TestSetup.WaitForPage<HomePage>();
                // SeaGreen is the colour for a ranking-1 report; the wait covers the profile
                // loading from the local table after the restart.
                Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(home, "SinceLastDailyReportPanel")
                    && home.Field<Frame>("SinceLastDailyReportPanel").BackgroundColor == Color.SeaGreen));
                var since = HeadlessHost.Invoke(() => home.Field<Label>("SinceLastDailyReportLabel").Text);
                // Only the text around the placeholder is compared: the part before "{" and the
                // part after "}". For a format "X {0} Y", "X 12 Y" passes whatever the seconds
                // are.
                Assert.StartsWith(AppStrings.DailyReportSinceLastSeconds.Split('{')[0], since);
                Assert.EndsWith(AppStrings.DailyReportSinceLastSeconds.Split('}')[1], since);

                // Ranking "2" opens the checklist with an orange button; null takes the emergency
                // tap, with a red button.
                foreach (var (ranking, colour) in new[] { ("2", Color.FromHex("#e67e00")), (null, Color.Red) })
                {
                    page = Open(home, ranking);
                    // AppSettings.SymptomRanking comes from the button's parameter, or is 9 after
                    // the emergency tap.
                    Assert.Equal(ranking ?? "9", AppSettings.SymptomRanking.ToString());
                    Assert.True(TestSetup.IsShown(page, "CheckListViewFrame"));
                    // The message entry is shown only on the emergency path.
                    Assert.Equal(ranking == null, TestSetup.IsShown(page, "EmergencyMessageEntry"));
                    Assert.Equal(colour, HeadlessHost.Invoke(() => page.Field<Button>("SymptomReportButton").BackgroundColor));
                    // The page is left without sending, so no report is stored for these rankings.
                    Back();
                    TestSetup.WaitForPage<HomePage>();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void EmergencyReportWithTickedSymptomsIsStoredAndAnEmptyChecklistIsRefused()
        {
            var (owner, home) = Ready();
            // With the downloaded list emptied, the next assert can show that opening the page
            // fetched the symptoms again.
            AppSettings.DownloadedAilmentSymptoms = string.Empty;

            var page = Open(home, null);
            // The checklist came from the server through ClinicalSymptoms.GetSymptoms, in sequence order.
            Assert.Contains(AppSettings.SelectedAilmentCode.ToString(), AppSettings.DownloadedAilmentSymptoms);
            var shown = HeadlessHost.Invoke(() => (List<ClinicalSymptom>)page.BindingContext);
            var onServer = HeadlessHost.Run(() => DbClinicalSymptoms.Instance.GetSymptomsByAilmentCodeAndLanguageAsync(AppSettings.SelectedAilmentCode, owner.PreferredLanguage));
            // The shown list must match the server's symptoms for this ailment and the owner's
            // language, ordered by SequenceNumber. The numbers must also run 1 to n, so box i is
            // symptom number i+1.
            Assert.Equal(onServer.OrderBy(s => s.SequenceNumber).Select(s => s.SymptomDesc), shown.Select(s => s.SymptomDesc));
            Assert.Equal(Enumerable.Range(1, shown.Count), shown.Select(s => s.SequenceNumber));

            // Nothing ticked: refused with its message.
            var count = HeadlessHost.Run(() => DbReportedSymptoms.Instance.GetReportedAllSymptomsByMemberIdAsync(owner.MemberId)).Count;
            // The count taken before must be unchanged after the refusal, showing that no report
            // reached the server.
            Submit(page, AppStrings.NoSymptomSelected);
            Assert.Equal(count, HeadlessHost.Run(() => DbReportedSymptoms.Instance.GetReportedAllSymptomsByMemberIdAsync(owner.MemberId)).Count);

            var boxes = CheckBoxes(page);
            HeadlessHost.Invoke(() =>
            {
                // Ticking indexes 1 and 3 gives "0101", padded with zeros to the symptom count;
                // for six symptoms that is "010100".
                boxes[1].IsChecked = true;
                boxes[3].IsChecked = true;
            });
            TestSetup.Type(page, ("EmergencyMessageEntry", "Cannot breathe"));

            // A failed send says so.
            TestSetup.Offline(DbReportedSymptoms.Instance, () => Submit(page, AppStrings.ReportSendFailed));

            // The failed send left the ticks and the message in place, so the same form is sent
            // again while online.
            Submit(page, AppStrings.ReportSendSucceeded);
            TestSetup.WaitForPage<HomePage>();
            var report = LastReport(owner);
            // 9 is the ranking that the emergency tap stores.
            Assert.Equal(9, report.SymptomRanking);
            Assert.Equal(AppSettings.SelectedAilmentCode, report.AilmentCode);
            Assert.Equal("0101".PadRight(shown.Count, '0'), report.SymptomCheckList);
            Assert.Equal("Cannot breathe", report.ShortMessage);
            Assert.Equal(owner.MemberId.MD5Hash(), report.AnonymizedId);
            Assert.Equal(owner.HealthCenterId, report.HealthCenterId);
            // A centre id above zero keeps the equality above from passing on two unset zeros.
            Assert.True(owner.HealthCenterId > 0);
        }

        [Fact]
        public void TimerFetchesMessagesChecksTheVersionAndClearsAVerifiedEmailFlag()
        {
            var (owner, home) = Ready();

            // A fresh guid lets this test's message be found on the server and deleted afterwards.
            var guid = Guid.NewGuid().ToString();
            try
            {
                // A broadcast on the server reaches the local table once and the banner.
                Assert.True(HeadlessHost.Run(() => DbMessages.Instance.SaveMessageAsync(new Message
                {
                    MessageGuid = guid, MessageType = EventType.BroadCastMessage, MessageSubject = "Vaccination day",
                    MessageBody = "Come to the health centre on Friday.", ExpiresAt = DateTimeOffset.Now.AddDays(2)
                }, true)));
                // The banner is compared with the first broadcast the server lists for the owner,
                // which need not be the one just saved.
                var first = HeadlessHost.Run(() => DbMessages.Instance.GetBroadUniCastMessagesAsync(owner.MemberId)).First(m => m.MessageType == EventType.BroadCastMessage);
                // With the countdown at zero, the next tick runs the message check at once instead
                // of after the interval.
                HeadlessHost.Invoke(() => App.CountDownToMessageCheck = 0);
                var banner = Banner();
                Assert.Equal(first.MessageSubject, HeadlessHost.Invoke(() => banner.MessageTitle));
                Dismiss(banner);
                // The fetched broadcast is stored in the local table exactly once.
                Assert.Single(HeadlessHost.Run(() => DbLocalMessages.Instance.GetAllItemsAsync()), m => m.MessageGuid == guid);
                // The next check is due after the app's interval.
                Assert.InRange(App.CountDownToMessageCheck, 800, 900);

                // The version notice, once the server's latest version is newer than this one.
                var newer = new Version(App.VersionString);
                // Raising the minor version gives a newer one: for a running 2.3.1 the server
                // would announce 2.4.0.
                SetLatestVersion($"{newer.Major}.{newer.Minor + 1}.0");
                HeadlessHost.Invoke(() => App.CountDownToVersionCheck = 0);
                var notice = Banner();
                Assert.Contains($"{newer.Major}.{newer.Minor + 1}.0", HeadlessHost.Invoke(() => notice.ExtraMessage));
                Dismiss(notice);
            }
            finally
            {
                // Nothing left on the server for the other tests' timers to show.
                var stored = HeadlessHost.Run(() => DbMessages.Instance.GetMessagesAsync()).FirstOrDefault(m => m.MessageGuid == guid);
                // The message may never have been saved if the test failed early, so a missing one
                // is skipped.
                if (stored != null)
                    HeadlessHost.Run(() => DbMessages.Instance.DeleteMessageAsync(stored));
                // With the latest version back at the app's own version, later version checks show
                // no notice.
                SetLatestVersion(App.VersionString);
            }

            // An e-mail change waits for verification; once the member opens the mailed link, the timer clears the pending flag.
            var email = $"{owner.MemberId}@example.org";
            // The new address stays pending until it is verified, and a mail with a link is
            // recorded for it.
            Assert.True(HeadlessHost.Run(() => Utils.TryToVerifyEmail(owner.MemberId, email)));
            Assert.True((App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Email) > 0);
            // The last mail to this address is taken, in case several were recorded.
            var mail = System.Text.Json.Nodes.JsonNode.Parse(TestSetup.Mail()).AsArray().Last(m => (string)m["to"] == email);
            // A check before the link is opened finds the change still pending and is due again later.
            HeadlessHost.Invoke(() => App.CountDownToUpdateCheck = 0);
            // A countdown back above 200 shows that the check ran and rescheduled itself while the
            // flag stayed set.
            Assert.True(HeadlessHost.WaitFor(() => App.CountDownToUpdateCheck > 200));
            Assert.True((App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Email) > 0);
            // Requesting the mailed link, as the member's browser would, verifies the address on
            // the server.
            TestSetup.Server((string)mail["link"]);
            HeadlessHost.Invoke(() => App.CountDownToUpdateCheck = 0);
            // The flag must clear in the active profile, on the server and in the local table.
            Assert.True(HeadlessHost.WaitFor(() => (App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Email) == 0));
            Assert.True(App.ActiveProfile.IsEmailVerified);
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(owner.MemberId));
            Assert.Equal(0, onServer.PendingUpdateFlags & PendingUpdate.Email);
            Assert.Equal(0, TestSetup.Local(owner.MemberId).PendingUpdateFlags & PendingUpdate.Email);
        }

        [Fact]
        public void TwoBroadcastsPostedInTurnEachReachTheBannerOnce()
        {
            var (owner, _) = Ready();
            // Two messages are posted one after the other, each checked before the next is saved.
            var guids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            try
            {
                // Each check banners the newest broadcast that this member has not yet seen.
                foreach (var guid in guids)
                {
                    Assert.True(HeadlessHost.Run(() => DbMessages.Instance.SaveMessageAsync(new Message
                    {
                        MessageGuid = guid, MessageType = EventType.BroadCastMessage, MessageSubject = "Notice " + guid,
                        MessageBody = "Clinics open on Saturday.", ExpiresAt = DateTimeOffset.Now.AddDays(2)
                    }, true)));
                    // Each round forces a message check at once, after its own broadcast is on the
                    // server.
                    HeadlessHost.Invoke(() => App.CountDownToMessageCheck = 0);
                    var banner = Banner();
                    Assert.Equal("Notice " + guid, HeadlessHost.Invoke(() => banner.MessageTitle));
                    Dismiss(banner);
                    // Shown, it is logged as seen by this member.
                    TestSetup.Eventually(() => HeadlessHost.Run(() => DbEventLogs.Instance.GetEventLogsAsync()).Any(l => l.EventId == $"{guid}:{owner.MemberId}"));
                }
            }
            finally
            {
                // Both messages are deleted whether or not the loop finished.
                foreach (var message in HeadlessHost.Run(() => DbMessages.Instance.GetMessagesAsync()).Where(m => guids.Contains(m.MessageGuid)))
                    HeadlessHost.Run(() => DbMessages.Instance.DeleteMessageAsync(message));
            }
        }

        [Fact]
        public void APushedMessageIsShownOnceAndOneWithoutATypeIsIgnored()
        {
            var (_, home) = Ready();
            // HomePage appears a second time after another tab.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//SettingsPage"));
            TestSetup.WaitForPage<SettingsPage>();
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//HomePage"));
            // Same checks that returning to the tab reuses the HomePage, which appears a second
            // time before the payloads are sent.
            Assert.Same(home, TestSetup.WaitForPage<HomePage>());

            var mark = TestSetup.Mark();
            // The first payload has no MessageType; it must be ignored without an unhandled
            // exception.
            var payloads = new[]
            {
                new Dictionary<string, string> { ["MessageBody0"] = "No type" },
                new Dictionary<string, string> { ["MessageType"] = "OTPMessage", ["MessageBody0"] = "Your code is 4711" },
                new Dictionary<string, string> { ["MessageType"] = "OTPMessage", ["MessageBody0"] = "Last" },
            };
            foreach (var payload in payloads)
                HeadlessHost.Invoke(() => MessagingCenter.Send<object, Dictionary<string, string>>(this, Constants.CONSTANT.MessagingCenterKey, payload));
            // The alert for the last payload is awaited before the earlier alerts are counted.
            TestSetup.WaitForAlert("Last", mark);
            // One alert despite two appearances of HomePage, so the payload was handled once.
            Assert.Single(TestSetup.Alerts(mark), a => a.Contains("Your code is 4711"));
            // The untyped payload was dropped without any unhandled exception.
            Assert.DoesNotContain(TestSetup.Log(mark), l => l.StartsWith("[unhandled]"));
        }

        /// <summary>
        /// The doubled braces are literal braces in the interpolated string, giving
        /// {"latestAppVersion":"2.4.0"}.
        /// </summary>
        static void SetLatestVersion(string version) =>
            TestSetup.Server("_settings", HttpMethod.Put, $"{{\"latestAppVersion\":\"{version}\"}}");

        /// <summary>The modal banner PleaseWait shows.</summary>
        static PleaseWaitModalPage Banner()
        {
            // The banner counts as shown once the host's current page is the modal
            // PleaseWaitModalPage.
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage is PleaseWaitModalPage), "no banner shown");
            return (PleaseWaitModalPage)HeadlessHost.CurrentPage;
        }

        static void Dismiss(PleaseWaitModalPage banner)
        {
            banner.Field<Button>("DismissButton").Click();
            // Dismissal is complete only when the modal has left, so the next banner wait cannot
            // see this one.
            Assert.True(HeadlessHost.WaitFor(() => !(HeadlessHost.CurrentPage is PleaseWaitModalPage)));
        }
    }
}
