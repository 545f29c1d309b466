/*
 * Drives the Xamarin.Forms app headlessly through the clinician's flows: signing in, changing and
 * resetting a password, the dashboard listing, assessment notes, messages and follow-ups. Helpers
 * first put members and symptom reports on the server. The tests then navigate with Shell and act
 * on controls, found either by their text or by their field name on the page. UI reads and writes
 * go through HeadlessHost.Invoke, and async calls go through HeadlessHost.Run, which hands back
 * their results. App.ActiveProfile and AppShell.Instance.IsClinicianLoggedIn outlive a test, so
 * Owner() ends any leftover clinician session before a login page is opened. Each member gets a
 * random id and a matching default email, so tests do not share members.
 */
using System;
using System.Linq;
using System.Net.Http;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class ClinicianTests
    {
        /// <summary>
        /// Every seeded member gets this password. Only its BCrypt hash goes to the server, and
        /// sign-ins and Verify checks compare against it.
        /// </summary>
        const string Password = "First#Pass2024";

        /// <summary>A member put on the server as an administrator would: clinician (0x4000) or not, with a BCrypt hash of the password.</summary>
        static Member NewMember(string firstName, long permissionFlags, int healthCenterId, double latitude = 0, string email = null)
        {
            // Next excludes its upper bound, so ids run from 300000001 to 999999998. The same id
            // also forms the default email address.
            var id = Random.Shared.Next(300000001, 999999999);
            // LocationLongitude also takes the latitude, so a member made with latitude 8.54 sits
            // at 8.54,8.54. The map check further down relies on that.
            return TestSetup.NewMember(new Member
            {
                MemberId = id, Email = email ?? $"m{id}@example.org", IsEmailVerified = true, PermissionFlags = permissionFlags,
                HashedPassword = BCrypt.Net.BCrypt.HashPassword(Password), Title = permissionFlags > 0 ? "Dr" : "",
                FirstName = firstName, SecondName = "Bekele", LastName = "Tola", Gender = 1, DateOfBirth = "01/02/1980",
                TelNumber = "0911000000", HealthCenterId = healthCenterId, LocationLatitude = latitude, LocationLongitude = latitude
            });
        }

        /// <summary>
        /// Reports are keyed by the MD5 hash of the member id rather than the id itself. IsAssessed
        /// is true exactly when assessedAt is given. The save's result is asserted, so a refused
        /// save fails the calling test at once.
        /// </summary>
        static void Report(int memberId, int healthCenterId, int ranking, DateTime reportedOn, DateTimeOffset? assessedAt = null, bool isDemo = false) =>
            Assert.True(HeadlessHost.Run(() => DbReportedSymptoms.Instance.SaveReportedSymptomAsync(new ReportedSymptom
            {
                AnonymizedId = memberId.MD5Hash(), HealthCenterId = healthCenterId, SymptomRanking = ranking, SymptomCheckList = "101000000",
                ReportedOn = reportedOn.ToString("yy-MM-dd HH:mm:ss.fff"), CreatedAt = reportedOn, IsAssessed = assessedAt != null,
                AssessedAt = assessedAt, IsDemo = isDemo
            }, true)));

        /// <summary>The owner of this install, with no clinician signed in.</summary>
        static AddedMember Owner()
        {
            // The value is discarded. TestSetup.Owner is read only for whatever its getter
            // prepares.
            _ = TestSetup.Owner;
            return HeadlessHost.Run(async () =>
            {
                // A clinician session leaves a temporary profile active. Both flags are cleared
                // and the owner is restored, so the next page opens as the owner sees it.
                if (AppShell.Instance.IsClinicianLoggedIn || App.ActiveProfile.IsTemporaryProfile)
                {
                    AppShell.Instance.IsClinicianLoggedIn = false;
                    await Profile.ChangeToOwner();
                }
                return App.ActiveProfile;
            });
        }

        /// <summary>The login page, as "medic" in the More menu opens it.</summary>
        static LoginPage OpenLoginPage()
        {
            // The page is opened signed out. Opened while a clinician is signed in, the same route
            // shows the change-password controls instead, as the first test shows.
            Owner();
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//LoginPage"));
            var page = TestSetup.WaitForPage<LoginPage>();
            // The Login button is visible only once the signed-out form is ready.
            Assert.True(HeadlessHost.WaitFor(() => page.Find<Button>(b => b.Text == "Login").IsVisible));
            return page;
        }

        static void SignIn(LoginPage page, string email, string password)
        {
            HeadlessHost.Invoke(() =>
            {
                // The first non-password Entry takes the address and the password Entry takes the
                // password.
                page.Find<Entry>(e => !e.IsPassword).Text = email;
                page.Find<Entry>(e => e.IsPassword).Text = password;
            });
            page.Find<Button>(b => b.Text == "Login").Click();
        }

        /// <summary>Signs the clinician in and waits for the dashboard's listing.</summary>
        static (CliniciansDashBoardPage page, CliniciansDashboardViewModel vm) OpenDashboard(Member clinician)
        {
            SignIn(OpenLoginPage(), clinician.Email, Password);
            var page = TestSetup.WaitForPage<CliniciansDashBoardPage>();
            // The view model is read through the page's field named "ViewModel".
            var vm = page.Field<CliniciansDashboardViewModel>("ViewModel");
            // A header that begins with "List" means the listing is shown rather than the editor.
            // Together with loaded centres and an idle view model, it marks the dashboard as ready
            // to read.
            Assert.True(HeadlessHost.WaitFor(() => vm.HealthCenters != null && !vm.IsBusy && vm.HeaderTitleLabel.StartsWith("List")));
            return (page, vm);
        }

        /// <summary>
        /// Rows are copied to an array on the UI thread and kept in listing order, so later reloads
        /// don't change what a caller already holds.
        /// </summary>
        static SymptomDataItem[] Rows(CliniciansDashboardViewModel vm, Member patient) =>
            HeadlessHost.Invoke(() => vm.SymptomsItems.Where(r => r.MemberId == patient.MemberId).ToArray());

        [Fact]
        public void ClinicianSignsInAndChangesPassword()
        {
            // An address held with capitals, as SettingsPage keeps a typed one.
            var clinician = NewMember("Sara", 0x4000, 1001, email: $"Sara.Tola.{Guid.NewGuid():N}@Clinic.example");
            var login = OpenLoginPage();
            SignIn(login, clinician.Email, Password);
            TestSetup.WaitForPage<CliniciansDashBoardPage>();
            // A clinician session runs as a temporary profile that carries the clinician's member
            // id.
            Assert.True(HeadlessHost.Invoke(() => AppShell.Instance.IsClinicianLoggedIn));
            Assert.Equal(clinician.MemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));
            Assert.True(HeadlessHost.Invoke(() => App.ActiveProfile.IsTemporaryProfile));

            // Opened while signed in, the page changes the password: current, new (strength scored), confirm.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//LoginPage"));
            login = TestSetup.WaitForPage<LoginPage>();
            var change = login.Find<Button>(b => b.Text == AppStrings.ButtonLabelChangePassword);
            // The first click, with nothing typed, starts the change. Each later pass types into
            // the password Entry and clicks: current password, then the new one, then its
            // confirmation.
            foreach (var typed in new[] { null, Password, "N3w!Secret#Pass", "N3w!Secret#Pass" })
            {
                if (typed != null)
                    HeadlessHost.Invoke(() => login.Find<Entry>(e => e.IsPassword).Text = typed);
                change.Click();
                // The condition is never true, so this only pauses for the given time between
                // steps.
                HeadlessHost.WaitFor(() => false, 1);
            }
            TestSetup.WaitForAlert(AppStrings.PasswordSuccessfullyChanged);
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(clinician.MemberId));
            // The server's hash must match the new password. Only the server is checked here;
            // nothing is stored locally.
            Assert.True(BCrypt.Net.BCrypt.Verify("N3w!Secret#Pass", onServer.HashedPassword));
            // The More menu the page returns to ends the temporary clinician session.
            Assert.True(HeadlessHost.WaitFor(() => !App.ActiveProfile.IsTemporaryProfile && HeadlessHost.CurrentPage is HomePage));

            // The old password is refused, the new one signs in.
            login = OpenLoginPage();
            SignIn(login, clinician.Email, Password);
            // A wrong password shows the PwdUserNameIncorrect status label instead of an alert.
            var status = login.Find<Label>(l => l.Text == AppStrings.PwdUserNameIncorrect);
            Assert.True(HeadlessHost.WaitFor(() => status.IsVisible));
            SignIn(login, clinician.Email, "N3w!Secret#Pass");
            TestSetup.WaitForPage<CliniciansDashBoardPage>();
        }

        [Fact]
        public void DashboardListsTheCentersReportsNewestFirst()
        {
            // Centre 9001 ("Z9001") sorts after the out-of-area and test centres.
            var clinician = NewMember("Sara", 0x4000, 9001);
            var patient = NewMember("Almaz", 0, 9001);
            Report(patient.MemberId, 9001, 3, DateTime.Now.AddHours(-2));
            Report(patient.MemberId, 9001, 1, DateTime.Now.AddHours(-1));
            var (page, vm) = OpenDashboard(clinician);
            var picker = page.Field<Picker>("HealthCenter");
            // With no choice made, the picker shows the clinician's own centre, whose item ends in
            // "[9001]".
            Assert.EndsWith("[9001]", HeadlessHost.Invoke(() => (string)picker.SelectedItem));

            var rows = Rows(vm, patient);
            // Newest first: the ranking-1 report, filed one hour ago, comes before the ranking-3
            // report filed two hours ago.
            Assert.Equal(new[] { 1, 3 }, rows.Select(r => r.SymptomRanking));
            // For these two reports, ColorCodingInfo is the ranking followed by ";0".
            Assert.Equal(new[] { "1;0", "3;0" }, rows.Select(r => r.ColorCodingInfo));
            Assert.All(rows, r => Assert.Equal("Almaz", r.FirstName));

            // With the hide switch on, only one of the patient's two rows stays. Turning it off
            // brings both back.
            HeadlessHost.Invoke(() => page.Field<Switch>("NormalSymptomsHideToggle").IsToggled = true);
            Assert.True(HeadlessHost.WaitFor(() => Rows(vm, patient).Length == 1));
            HeadlessHost.Invoke(() => page.Field<Switch>("NormalSymptomsHideToggle").IsToggled = false);
            Assert.True(HeadlessHost.WaitFor(() => Rows(vm, patient).Length == 2));

            // The header checkbox selects every row in the listing, not only this patient's.
            HeadlessHost.Invoke(() => page.Field<CheckBox>("HeaderCheckBox").IsChecked = true);
            Assert.True(HeadlessHost.Invoke(() => vm.SymptomsItems.All(r => r.IsSelected)));

            // Another centre, then refresh: its reports replace this one's.
            HeadlessHost.Invoke(() => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => i.EndsWith("[1002]"))));
            page.Field<Button>("ButtonRefreshListing").Click();
            Assert.True(HeadlessHost.WaitFor(() => !vm.IsBusy && Rows(vm, patient).Length == 0));
            HeadlessHost.Invoke(() => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => i.EndsWith("[9001]"))));
            page.Field<Button>("ButtonRefreshListing").Click();
            Assert.True(HeadlessHost.WaitFor(() => !vm.IsBusy && Rows(vm, patient).Length == 2));
        }

        [Fact]
        public void ClinicianAssessesAReport()
        {
            var clinician = NewMember("Sara", 0x4000, 1002);
            var patient = NewMember("Almaz", 0, 1002);
            var demoPatient = NewMember("Demo", 0, 1002);
            Report(patient.MemberId, 1002, 3, DateTime.Now.AddHours(-2));
            Report(patient.MemberId, 1002, 5, DateTime.Now.AddHours(-1));
            Report(demoPatient.MemberId, 1002, 3, DateTime.Now.AddHours(-1), isDemo: true);
            var (page, vm) = OpenDashboard(clinician);

            // The newest row is the ranking-5 report. Tapping it opens the note editor for that
            // patient.
            HeadlessHost.Invoke(() => vm.ListItemTapped.Execute(Rows(vm, patient)[0]));
            // Nine flags, one for each character of the seeded check list "101000000".
            Assert.True(HeadlessHost.WaitFor(() => vm.IsTextEditorGridVisible && vm.SymptomsFlags.Count == 9));
            // The summary counts both of this patient's reports. The demo member's report is not
            // counted.
            Assert.True(HeadlessHost.WaitFor(() => page.Field<Label>("PatientHistorySummary").Text?.Contains("There are 2 symptom reports") == true));
            // The patient is not in wide contact with the public.
            Assert.DoesNotContain("general public", HeadlessHost.Invoke(() => page.Field<Label>("PatientHistorySummary").Text));
            var save = page.Field<Button>("SaveOrSendButton");
            // In assessment mode the button reads "Save Note". In message mode, further down, it
            // reads "Send Message".
            Assert.Equal("Save Note", HeadlessHost.Invoke(() => save.Text));

            // Refused: no text, then no risk factor.
            save.Click();
            TestSetup.WaitForAlert("There is no note text to save.");
            HeadlessHost.Invoke(() =>
            {
                page.Field<Editor>("MessageNotesEditor").Text = "Call the patient tomorrow.";
                // SelectedIndex -1 clears the risk factor, so the second refusal is about the
                // picker rather than the text.
                page.Field<Picker>("RiskFactorPicker").SelectedIndex = -1;
            });
            save.Click();
            TestSetup.WaitForAlert("Please select the Risk-Factor Profile Index");
            // Neither refusal left a note on the server.
            Assert.Empty(HeadlessHost.Run(() => DbAssessmentNotes.Instance.GetAssessmentNotesByMemberIdAsync(patient.MemberId)));

            HeadlessHost.Invoke(() => page.Field<Picker>("RiskFactorPicker").SelectedIndex = 2);
            save.Click();
            // Saving goes to the server, so this wait allows 30 rather than the default.
            Assert.True(HeadlessHost.WaitFor(() => !vm.IsBusy && !vm.IsTextEditorGridVisible, 30));
            var note = Assert.Single(HeadlessHost.Run(() => DbAssessmentNotes.Instance.GetAssessmentNotesByMemberIdAsync(patient.MemberId)));
            Assert.Equal("Call the patient tomorrow.", note.SummaryText);
            Assert.Equal(2, note.AssessedRiskFactor);
            var reports = HeadlessHost.Run(() => DbReportedSymptoms.Instance.GetReportedAllSymptomsByMemberIdAsync(patient.MemberId));
            // A single note marks every report of the patient, the older ranking-3 one included,
            // as assessed. Each report is linked to the note's AssessmentGuid with risk factor 2.
            Assert.All(reports, r => Assert.True(r.IsAssessed && r.AssessmentLinkGuid == note.AssessmentGuid && r.AssessedRiskFactor == 2));
            Assert.Contains(HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync()), l => l.EntryName == "AssessmentNoteSaving" && l.SubjectId == patient.MemberId);
            // The listing shows the change without a refresh.
            Assert.All(Rows(vm, patient), r => Assert.Equal("Yes", r.IsAssessedYesNo));

            // A demo report, opened from its context menu, is not saved.
            HeadlessHost.Invoke(() => vm.ContextMenuAssessReportedCommand.Execute(Rows(vm, demoPatient)[0]));
            // The header's "Demo" can come from the demo member's first name as well.
            Assert.True(HeadlessHost.WaitFor(() => vm.IsTextEditorGridVisible && vm.HeaderTitleLabel.Contains("Demo")));
            HeadlessHost.Invoke(() => page.Field<Editor>("MessageNotesEditor").Text = "Demo note.");
            save.Click();
            // A demo report gets this alert instead of a save, and no note exists for that member
            // afterwards.
            TestSetup.WaitForAlert("Assessment Note Won't Be Saved!");
            Assert.Empty(HeadlessHost.Run(() => DbAssessmentNotes.Instance.GetAssessmentNotesByMemberIdAsync(demoPatient.MemberId)));
        }

        /// <summary>The profile button of HomePage, then ProfileSwitchPage's sign-out button.</summary>
        static void SignOut()
        {
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//HomePage"));
            var home = TestSetup.WaitForPage<HomePage>();
            // A ToolbarItem has no click method, so it is activated through IMenuItemController.
            HeadlessHost.Invoke(() => ((IMenuItemController)home.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            var switchPage = TestSetup.WaitForPage<ProfileSwitchPage>();
            var signOut = switchPage.Field<Button>("SignOutButton");
            Assert.True(HeadlessHost.WaitFor(() => signOut.IsVisible));
            signOut.Click();
            // Signing out ends the temporary profile and returns to HomePage.
            Assert.True(HeadlessHost.WaitFor(() => !App.ActiveProfile.IsTemporaryProfile && HeadlessHost.CurrentPage is HomePage));
        }

        [Fact]
        public void ClinicianMessagesThePatientAndCreatesAFollowUp()
        {
            // The device owner is the patient here, so that signing out later brings the message
            // to this device's own profile.
            var owner = Owner();
            var center = owner.HealthCenterId;
            var clinician = NewMember("Sara", 0x4000, center);
            var other = NewMember("Kebede", 0, center, latitude: 8.54);
            Report(owner.MemberId, center, 4, DateTime.Now.AddHours(-1));
            // This report is already assessed, which is what later offers the follow-up.
            Report(other.MemberId, center, 3, DateTime.Now.AddHours(-3), assessedAt: DateTimeOffset.Now.AddHours(-2));
            var (page, vm) = OpenDashboard(clinician);
            var row = Rows(vm, owner)[0];

            // A draft of subject and body survives leaving the editor.
            HeadlessHost.Invoke(() => vm.ContextMenuSendMessageCommand.Execute(row));
            // The context menu opens the editor in message mode.
            Assert.True(HeadlessHost.WaitFor(() => vm.IsTextEditorGridVisible && vm.SaveOrSendButtonLabel == "Send Message"));
            HeadlessHost.Invoke(() =>
            {
                page.Field<Entry>("MessageSubjectEntry").Text = "Your report";
                page.Field<Editor>("MessageNotesEditor").Text = "Please call the health centre.";
            });
            page.Field<Button>("ShowListingButton").Click();
            Assert.True(HeadlessHost.WaitFor(() => !vm.IsTextEditorGridVisible));
            // Leaving the editor stores the subject under "{memberId}-{ReportedOn}-MessageSubject"
            // in local settings.
            Assert.Equal("Your report", HeadlessHost.Run(() => DbLocalSettings.Instance.GetItemByKeyAsync($"{owner.MemberId}-{row.ReportedOn}-MessageSubject"))?.StringValue);
            HeadlessHost.Invoke(() => vm.ContextMenuSendMessageCommand.Execute(Rows(vm, owner)[0]));
            // The body's draft is restored before the subject's.
            Assert.True(HeadlessHost.WaitFor(() => vm.IsTextEditorGridVisible && page.Field<Editor>("MessageNotesEditor").Text == "Please call the health centre."
                && page.Field<Entry>("MessageSubjectEntry").Text == "Your report"));
            // Sent from a phone whose clock is behind UTC.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Changing TZ takes effect only after ClearCachedData drops the cached local zone. The
            // finally block restores both, even when the wait fails.
            Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                page.Field<Button>("SaveOrSendButton").Click();
                Assert.True(HeadlessHost.WaitFor(() => !vm.IsBusy && !vm.IsTextEditorGridVisible, 30));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            // Exactly one message with this subject must reach the owner.
            var message = Assert.Single(HeadlessHost.Run(() => DbMessages.Instance.GetBroadUniCastMessagesAsync(owner.MemberId)), m => m.MessageSubject == "Your report");
            Assert.Equal((int)MessageTypes.UnicastMessage, message.MessageType);

            HeadlessHost.Invoke(() => vm.ContextMenuGenerateReportCommand.Execute(Rows(vm, other)[0]));
            // Generating a report only shows this alert for now.
            TestSetup.WaitForAlert("This will be operational soon.");
            // Earlier launches are cleared, so the check below sees only the map launch.
            Xamarin.Essentials.Device.Opened.Clear();
            HeadlessHost.Invoke(() => vm.ContextMenuViewLocationCommand.Execute(Rows(vm, other)[0]));
            // The map URI starts with latitude then longitude, and both are 8.54 for this member.
            Assert.True(HeadlessHost.WaitFor(() => Xamarin.Essentials.Device.Opened.Any(o => o.StartsWith("map:8.54,8.54"))));

            // An assessed report offers a follow-up: a new, unassessed report of the same member.
            HeadlessHost.Invoke(() => vm.ListItemTapped.Execute(Rows(vm, other)[0]));
            var followUp = page.Field<Button>("CreateFollowUpButton");
            Assert.True(HeadlessHost.WaitFor(() => vm.IsTextEditorGridVisible && followUp.IsVisible));
            followUp.Click();
            // The follow-up is a new unassessed report of the same member in the same centre, with
            // ranking 0.
            TestSetup.Eventually(() => HeadlessHost.Run(() => DbReportedSymptoms.Instance.GetReportedUnAssessedSymptomsByMemberIdAsync(other.MemberId)).Any(r => r.SymptomRanking == 0 && r.HealthCenterId == center));

            // Back on the patient's phone, HomePage's message check stores the message.
            SignOut();
            Assert.False(HeadlessHost.Invoke(() => AppShell.Instance.IsClinicianLoggedIn));
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));
            // The countdown is set to zero so HomePage's message check is due.
            HeadlessHost.Invoke(() => App.CountDownToMessageCheck = 0);
            // The check stores the sent message locally, where it can be found by its MessageGuid.
            TestSetup.Eventually(() => HeadlessHost.Run(() => DbLocalMessages.Instance.GetItemByGuidAsync(message.MessageGuid)) != null);
        }

        [Fact]
        public void SignInIsRefusedAndPasswordResetIsSent()
        {
            var clinician = NewMember("Sara", 0x4000, 1001);
            var plain = NewMember("Lemma", 0, 1001);
            var login = OpenLoginPage();

            // An address that isn't valid is refused with an alert quoting what was typed.
            SignIn(login, "not-an-email", Password);
            TestSetup.WaitForAlert(string.Format(AppStrings.EmailAddressIsNotValid, "not-an-email"));
            // The "nobody" prefix gives an address that no member has.
            SignIn(login, "nobody" + clinician.Email, Password);
            TestSetup.WaitForAlert(string.Format(AppStrings.EmailAddressIsNotExist, "nobody" + clinician.Email));
            SignIn(login, clinician.Email, "Wrong#Pass2024");
            var status = login.Find<Label>(l => l.Text == AppStrings.PwdUserNameIncorrect);
            Assert.True(HeadlessHost.WaitFor(() => status.IsVisible));
            Assert.False(HeadlessHost.Invoke(() => AppShell.Instance.IsClinicianLoggedIn));

            // The wrong password offers a reset: the pending flag is set and the mail sent; the password still signs in until the mailed link sets a new one.
            var ownerFlags = HeadlessHost.Invoke(() => App.ActiveProfile.PendingUpdateFlags);
            login.Find<Button>(b => b.Text == "reset password").Click();
            TestSetup.WaitForAlert(string.Format(AppStrings.PasswordResetSent, clinician.Email));
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(clinician.MemberId));
            // Masking with 2 checks only that bit of the pending flags, whatever the other bits
            // hold.
            Assert.Equal(2, onServer.PendingUpdateFlags & 2);
            Assert.True(BCrypt.Net.BCrypt.Verify(Password, onServer.HashedPassword));
            var mail = TestSetup.Mail();
            // Spaces are removed so the match holds however the mail JSON is spaced.
            Assert.Contains($"\"to\":\"{clinician.Email}\"", mail.Replace(" ", ""));
            // The device's owner asked for nothing.
            Assert.Equal(ownerFlags, TestSetup.Local(AppSettings.HostMemberId).PendingUpdateFlags);

            // A member without clinical permission is offered the support request.
            login = OpenLoginPage();
            SignIn(login, plain.Email, Password);
            // A valid sign-in without clinical permission gets this alert and then opens
            // TechSupportPage.
            TestSetup.WaitForAlert("no access permission for the Clinicians Dashboard");
            TestSetup.WaitForPage<TechSupportPage>();
            Assert.False(HeadlessHost.Invoke(() => AppShell.Instance.IsClinicianLoggedIn));
            // Without a signed-in clinician the dashboard sends the user to the More tab.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("CliniciansDashBoardPage"));
            TestSetup.WaitForPage<MoreMenuPage>();
        }
    }
}
