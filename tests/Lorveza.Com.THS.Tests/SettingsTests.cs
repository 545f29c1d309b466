/*
 * Exercises the settings page against the server's member store and the local profile cache. Tests
 * change a Member through DbMembers, open the Settings tab, and drive its entries, buttons and
 * radio buttons. They then check the server row, the local row, raised alerts and app-wide
 * settings. Alerts are awaited by text from a mark, and queued Answers reply to dialogs in the
 * order they open. Tests that change permission flags, language, demo mode or names put them back
 * at the end; names are restored in a finally block, so a failed assertion still restores them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The card first shows the cached profile; the server's changed locality and the health
        /// centre name are written to the local row afterwards.
        /// </summary>
        [Fact]
        public void ProfileCardShowsTheOwnerAndRefreshesTheCachedMemberFromTheServer()
        {
            var owner = TestSetup.Owner;
            // A profile that has not yet fetched its health centre's name.
            HeadlessHost.Run(() =>
            {
                // Clearing the cached health centre name makes a non-empty name later evidence
                // that the page fetched it.
                App.ActiveProfile.HealthCenterName = null;
                return DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
            });
            var m = ServerMember(owner.MemberId);
            // Ticks make the locality unique, so the local row can only hold it after a refresh
            // from the server.
            var locality = "Bole " + DateTime.UtcNow.Ticks;
            m.Locality = locality;
            Save(m);

            // The card shows the cached profile; the refresh from the server comes after.
            var (title, email) = HeadlessHost.Invoke(() => (owner.Title, owner.Email));
            var page = OpenSettings();
            // The telephone label shows the number formatted with country code and spacing.
            Assert.Equal("+251 91 123 4567", Text(page, "TelNumber"));
            Assert.Equal(owner.MemberId.ToString(), Text(page, "RegNumber"));
            Assert.Equal(owner.SecondName, page.Field<Entry>("SecondName").Text);
            // Null and empty count as equal on both sides of these checks.
            Assert.Equal(title ?? "", page.Field<Entry>("TitleEntry").Text ?? "");
            Assert.Equal(email ?? "", page.Field<Entry>("EmailEntry").Text ?? "");
            // The address text carries the locality with a "Locality" prefix and also contains
            // Adama.
            Assert.Contains("Locality Bole", Text(page, "Address"));
            Assert.Contains("Adama", Text(page, "Address"));
            // By now the local row must hold the server's locality and a health centre name that
            // matches the label.
            var local = TestSetup.Local(owner.MemberId);
            Assert.Equal(locality, local.Locality);
            Assert.False(string.IsNullOrEmpty(local.HealthCenterName));
            Assert.Equal(local.HealthCenterName, Text(page, "HealthCenterName"));
        }

        /// <summary>
        /// A name with a digit is refused and changes nothing; lowercase names are title-cased on
        /// each dot-separated part ("w.alemu" becomes "W.Alemu") and saved on the server and the
        /// phone; the finally block saves the original names again.
        /// </summary>
        [Fact]
        public void EditedNamesAreCheckedTitleCasedAndKept()
        {
            var owner = TestSetup.Owner;
            var (first, second) = HeadlessHost.Invoke(() => (owner.FirstName, owner.SecondName));
            var page = OpenSettings();
            var save = page.Field<Button>("SaveButton");
            // The save button stays hidden until an entry is edited.
            Assert.False(Visible(save));

            // A refused name changes nothing, on the phone or on the server.
            TestSetup.Type(page, ("FirstName", "A1"));
            Assert.True(Visible(save));
            var mark = TestSetup.Mark();
            save.Click();
            TestSetup.WaitForAlert(AppStrings.FullNamePatternMatchFail, mark);
            // The refusal is checked in three places: the active profile, the server row and the
            // local row.
            Assert.Equal(first, HeadlessHost.Invoke(() => App.ActiveProfile.FirstName));
            Assert.Equal(first, ServerMember(owner.MemberId).FirstName);
            Assert.Equal(first, TestSetup.Local(owner.MemberId).FirstName);

            try
            {
                TestSetup.Type(page, ("FirstName", "meronit"), ("SecondName", "w.alemu"));
                save.Click();
                // The save button hiding again shows the save has finished.
                Assert.True(HeadlessHost.WaitFor(() => !Visible(save)), "names not saved");
                var server = ServerMember(owner.MemberId);
                Assert.Equal(("Meronit", "W.Alemu"), (server.FirstName, server.SecondName));
                var local = TestSetup.Local(owner.MemberId);
                Assert.Equal(("Meronit", "W.Alemu"), (local.FirstName, local.SecondName));
                // The page appears again and refreshes its card from the server.
                page = OpenSettings();
                Assert.Equal("Meronit", page.Field<Entry>("FirstName").Text);
                Assert.Equal("W.Alemu", page.Field<Entry>("SecondName").Text);
            }
            finally
            {
                // page may be the reopened one; the original names are restored through the UI,
                // then the test waits until the server has them.
                TestSetup.Type(page, ("FirstName", first), ("SecondName", second));
                page.Field<Button>("SaveButton").Click();
                TestSetup.Eventually(() => ServerMember(owner.MemberId).FirstName == first);
            }
        }

        /// <summary>
        /// A title is accepted only from the list shown in the alert; "Dr." is saved as "Dr" and
        /// the entry turns read-only, so the title can be set only once.
        /// </summary>
        [Fact]
        public void TitleIsSetOnceFromTheAcceptedList()
        {
            var owner = TestSetup.Owner;
            var m = ServerMember(owner.MemberId);
            // The title is cleared on the server and in the active profile so the entry starts
            // empty.
            m.Title = null;
            Save(m);
            HeadlessHost.Invoke(() => App.ActiveProfile.Title = null);
            var page = OpenSettings();
            var save = page.Field<Button>("TitleSaveButton");

            TestSetup.Type(page, ("TitleEntry", "Sir"));
            var mark = TestSetup.Mark();
            save.Click();
            // "Sir" is not in the list, so the alert lists the accepted titles and the server
            // title stays empty.
            TestSetup.WaitForAlert("Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr", mark);
            Assert.True(string.IsNullOrEmpty(ServerMember(owner.MemberId).Title));

            // The trailing dot is dropped, so the saved title is "Dr".
            TestSetup.Type(page, ("TitleEntry", "Dr."));
            save.Click();
            // The same mark is reused, so the success alert is looked for among all alerts since
            // the first click.
            TestSetup.WaitForAlert(AppStrings.TitleSuccessfullyUpdated, mark);
            Assert.Equal("Dr", ServerMember(owner.MemberId).Title);
            Assert.Equal("Dr", TestSetup.Local(owner.MemberId).Title);
            Assert.True(HeadlessHost.Invoke(() => page.Field<Entry>("TitleEntry").IsReadOnly));
        }

        /// <summary>
        /// The address is checked for form, then for use by another member, and saved locally; at
        /// verification it is checked for use again before a mail is sent to it.
        /// </summary>
        [Fact]
        public void EmailIsCheckedSavedAndSentForVerification()
        {
            var owner = TestSetup.Owner;
            var m = ServerMember(owner.MemberId);
            m.Email = null;
            m.IsEmailVerified = false;
            Save(m);
            HeadlessHost.Invoke(() =>
            {
                App.ActiveProfile.Email = null;
                App.ActiveProfile.IsEmailVerified = false;
            });
            // Ticks make both addresses unique to this run.
            var stamp = DateTime.UtcNow.Ticks;
            var taken = $"taken{stamp}@example.com";
            var mine = $"abebe{stamp}@example.com";
            // The other member holds the taken address, so the first well-formed try is refused as
            // in use.
            var other = OtherMember(taken);
            var page = OpenSettings();
            var button = page.Field<Button>("EmailSaveButton");

            var mark = TestSetup.Mark();
            TestSetup.Type(page, ("EmailEntry", "abebe@example"));
            button.Click();
            TestSetup.Type(page, ("EmailEntry", taken));
            button.Click();
            // Both alerts come from the same mark: the in-use alert is awaited, then the earlier
            // not-valid alert is looked for.
            TestSetup.WaitForAlert(string.Format(AppStrings.EmailAddressIsUse, taken), mark);
            Assert.Contains(TestSetup.Alerts(mark), a => a.Contains(string.Format(AppStrings.EmailAddressIsNotValid, "abebe@example")));

            TestSetup.Type(page, ("EmailEntry", mine));
            button.Click();
            // Once an address is saved, the button turns into the verify action.
            Assert.True(HeadlessHost.WaitFor(() => button.Text == AppStrings.VerifyYourEmail));
            Assert.Equal(mine, TestSetup.Local(owner.MemberId).Email);

            // Another member took the address before it was verified.
            other.Email = mine;
            Save(other);
            mark = TestSetup.Mark();
            button.Click();
            TestSetup.WaitForAlert(string.Format(AppStrings.EmailAddressIsUse, mine), mark);
            // An address in use gets no mail.
            Assert.DoesNotContain(mine, TestSetup.Mail());
            // The other member gets the taken address back, so the owner's address is free again.
            other.Email = taken;
            Save(other);

            // Verification now succeeds: the server row holds the address, the lowest bit of
            // PendingUpdateFlags is set, and a mail contains the address.
            button.Click();
            TestSetup.WaitForAlert(AppStrings.PleaseResturnAfterVerifyingEmail, mark);
            m = ServerMember(owner.MemberId);
            Assert.Equal(mine, m.Email);
            Assert.Equal(1L, m.PendingUpdateFlags & 1L);
            Assert.Contains(mine, TestSetup.Mail());
        }

        /// <summary>
        /// Checking a language radio button saves the choice to App, AppSettings, the resource
        /// culture and the local row, then replaces MainPage.
        /// </summary>
        [Fact]
        public void LanguageChoiceIsKeptAndRestartsNavigation()
        {
            var owner = TestSetup.Owner;
            var page = OpenSettings();
            var shell = HeadlessHost.Invoke(() => Application.Current.MainPage);
            HeadlessHost.Invoke(() => page.Field<RadioButton>("amLanguage").IsChecked = true);
            Assert.True(HeadlessHost.WaitFor(() => Application.Current.MainPage != shell));
            Assert.Equal("am", App.UserInterfaceLanguage);
            Assert.Equal("am", AppSettings.PreferredLanguage);
            Assert.Equal("am", AppStrings.Culture.Name);
            Assert.Equal("am", TestSetup.Local(owner.MemberId).PreferredLanguage);

            // The page shows the Amharic resource's texts.
            var save = AppStrings.ResourceManager.GetString("SettingsSave", new CultureInfo("am"));
            // The Amharic and invariant texts must differ, otherwise the button check below would
            // prove nothing.
            Assert.NotEqual(AppStrings.ResourceManager.GetString("SettingsSave", CultureInfo.InvariantCulture), save);
            page = OpenSettings();
            Assert.Equal(save, page.Field<Button>("SaveButton").Text);
            // Switching back to English restores the language for later tests.
            HeadlessHost.Invoke(() => page.Field<RadioButton>("enLanguage").IsChecked = true);
            Assert.True(HeadlessHost.WaitFor(() => AppSettings.PreferredLanguage == "en" && AppStrings.Culture.Name == "en"));
        }

        /// <summary>
        /// Two made-up codes leave the flags at 0, and the deployment's clinician code sets
        /// IsClinician with a single alert for all three. As clinical admin, the same entry takes a
        /// member id. The owner's own id and an unknown id are refused. Another member is granted
        /// the clinical level after a yes and a level answer, and a second grant is refused.
        /// </summary>
        [Fact]
        public void ActivationCodesSetFlagsAndAClinicalAdminGrantsALevel()
        {
            var owner = TestSetup.Owner;
            // Flags start at 0, so the result must equal IsClinician alone.
            SetFlags(owner.MemberId, 0);
            var page = OpenSettings();
            var mark = TestSetup.Mark();
            // No code is built into the app; the deployment's code grants clinician access.
            Submit(page, "1234 1234 1234 1234");
            Submit(page, "1234 1234 1234 1235");
            Assert.Equal(0, ServerMember(owner.MemberId).PermissionFlags);
            Submit(page, Constants.CONSTANT.ClinicianActivationCode);
            TestSetup.Eventually(() => Logs("IsClinician", owner.MemberId).Any());
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(owner.MemberId).PermissionFlags);
            Assert.Single(TestSetup.Alerts(mark));

            var other = OtherMember(null);
            SetFlags(owner.MemberId, (long)PermissionFlag.IsClinicalAdmin);
            page = OpenSettings();
            Assert.True(AppSettings.IsClinicalAdmin);
            mark = TestSetup.Mark();
            Submit(page, owner.MemberId.ToString());
            Submit(page, "999999998");
            // Answers are queued in dialog order: the confirmation first, then the level picked.
            HeadlessHost.Answers.Enqueue(true);
            HeadlessHost.Answers.Enqueue("Level 2: Clinical");
            Submit(page, other.MemberId.ToString());
            TestSetup.Eventually(() => Logs("GrantingAccessPermissionByClinicalAdmin", other.MemberId).Any());
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(other.MemberId).PermissionFlags);

            HeadlessHost.Answers.Enqueue(true);
            HeadlessHost.Answers.Enqueue("Level 3: Nurse & Related");
            Submit(page, other.MemberId.ToString());
            // The level 3 grant is refused because the member already holds level 2, so its flags
            // stay IsClinician.
            TestSetup.WaitForAlert("already has 'Level 2 (Clinician)'", mark);
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(other.MemberId).PermissionFlags);
            Assert.Contains(TestSetup.Alerts(mark), a => a.Contains("grant permission to yourself"));
            Assert.Contains(TestSetup.Alerts(mark), a => a.Contains("No user exists with User ID 999999998"));
            // Server flags and App.IsClinician are reset for later tests.
            SetFlags(owner.MemberId, 0);
            App.IsClinician = false;
        }

        /// <summary>
        /// Hide hides the clinical admin panel and sets the reminder setting; restoring tips clears
        /// that setting and every stored tip key, and the panel shows again.
        /// </summary>
        [Fact]
        public void ClinicalAdminReminderHidesAndRestoringTipsShowsItAgain()
        {
            var owner = TestSetup.Owner;
            SetFlags(owner.MemberId, (long)PermissionFlag.IsClinicalAdmin);
            AppSettings.IsClinicalAdminReminderHidden = false;
            // A tip is marked viewed so the restore has a stored key to clear.
            HeadlessHost.Run(() => TipMessage.SetAsViewed("InitialTip", "en"));
            var page = OpenSettings();
            var vm = page.Field<SettingsPageViewModel>("ViewModel");
            Assert.True(vm.IsClinicalAdminInfoPanelVisible);

            var hide = page.Find<Label>(l => l.Text == "Hide");
            // SendTapped raises the Tapped event of the Hide label's first recognizer.
            HeadlessHost.Invoke(() => ((TapGestureRecognizer)hide.GestureRecognizers[0]).SendTapped(hide));
            Assert.False(vm.IsClinicalAdminInfoPanelVisible);
            Assert.True(AppSettings.IsClinicalAdminReminderHidden);

            page.Find<Button>(b => b.Text == "Restore hidden tips").Click();
            Assert.True(HeadlessHost.WaitFor(() => vm.IsClinicalAdminInfoPanelVisible));
            Assert.False(AppSettings.IsClinicalAdminReminderHidden);
            Assert.Empty(HeadlessHost.Run(() => DbLocalSettings.Instance.GetAllTipKeysAsync()));
            SetFlags(owner.MemberId, 0);
        }

        [Fact]
        public void LongPressesSwitchDemoModeAndTheWindowsLicenseCheckRefuses()
        {
            var page = OpenSettings();
            // The platform's long-press effect flags the event and runs the bound command.
            var demo = AppSettings.IsDemoModeEnabled;
            var label = page.Find<Label>(l => l.Text == "Profile");
            // Seven presses are made; the test checks only that demo mode changed, not after which
            // press.
            for (int i = 0; i < 7; i++)
                HeadlessHost.Invoke(() =>
                {
                    App.IsTapHoldEvent = true;
                    Effects.TapAndHold.GetCommand(label).Execute(null);
                });
            Assert.True(HeadlessHost.WaitFor(() => AppSettings.IsDemoModeEnabled != demo));

            var mark = TestSetup.Mark();
            page.Find<Button>(b => b.Text == "Check Windows License").Click();
            TestSetup.WaitForAlert("License does not exist", mark, 10);
            Assert.False(AppSettings.IsAppLisensedForUWP);
            // On this host the license check fails, and the label states the app is not licensed.
            Assert.Equal("NOT Licensed for Windows OS.", Text(page, "UWPLicenseStatementLabel"));
            // Demo mode is put back to its starting value.
            AppSettings.IsDemoModeEnabled = demo;
        }

        /// <summary>A fresh shell of the enrolled owner, then its Settings tab once it has appeared.</summary>
        static SettingsPage OpenSettings()
        {
            // The owner is read for its setup; the wait on IsBusy lets the page finish loading
            // before tests read it.
            var owner = TestSetup.Owner;
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//SettingsPage"));
            var page = TestSetup.WaitForPage<SettingsPage>();
            Assert.True(HeadlessHost.WaitFor(() => !page.Field<SettingsPageViewModel>("ViewModel").IsBusy), "settings still busy");
            return page;
        }

        /// <summary>
        /// Types the code, clicks the code save button and briefly waits for an alert; the WaitFor
        /// result is ignored, so a code that raises no alert does not fail here.
        /// </summary>
        static void Submit(SettingsPage page, string code)
        {
            TestSetup.Type(page, ("ValidationCode", code));
            var mark = TestSetup.Mark();
            page.Field<Button>("VeriCodeSaveButton").Click();
            HeadlessHost.WaitFor(() => TestSetup.Alerts(mark).Any(), 2);
        }

        static string Text(Page page, string label) => HeadlessHost.Invoke(() => page.Field<Label>(label).Text);

        static bool Visible(VisualElement v) => HeadlessHost.Invoke(() => v.IsVisible);

        static Member ServerMember(int id) => HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(id));

        static void Save(Member m) => Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(m, false)));

        /// <summary>
        /// Read, change and save, so the other fields of the server row keep their values.
        /// </summary>
        static void SetFlags(int memberId, long flags)
        {
            var m = ServerMember(memberId);
            m.PermissionFlags = flags;
            Save(m);
        }

        /// <summary>Another member, as the server holds it (with its row id, for updates).</summary>
        static Member OtherMember(string email) => ServerMember(TestSetup.NewMember(new Member { FirstName = "Lensa", LastName = "Gudina", Email = email }).MemberId);

        /// <summary>
        /// Server system logs filtered by entry name and subject id.
        /// </summary>
        static List<SystemLog> Logs(string entry, int subjectId) =>
            HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync()).Where(l => l.EntryName == entry && l.SubjectId == subjectId).ToList();
    }
}
