using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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
        [Fact]
        public void ProfileCardShowsTheOwnerAndRefreshesTheCachedMemberFromTheServer()
        {
            var owner = TestSetup.Owner;
            // A profile that has not yet fetched its health centre's name.
            HeadlessHost.Run(() => { App.ActiveProfile.HealthCenterName = null; return DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile); });
            var m = ServerMember(owner.MemberId);
            var locality = "Bole " + DateTime.UtcNow.Ticks;
            m.Locality = locality;
            Save(m);

            // The card shows the cached profile; the refresh from the server comes after.
            var (title, email) = HeadlessHost.Invoke(() => (owner.Title, owner.Email));
            var page = OpenSettings();
            Assert.Equal("+251 91 123 4567", Text(page, "TelNumber"));
            Assert.Equal(owner.MemberId.ToString(), Text(page, "RegNumber"));
            Assert.Equal(owner.SecondName, page.Field<Entry>("SecondName").Text);
            Assert.Equal(title ?? "", page.Field<Entry>("TitleEntry").Text ?? "");
            Assert.Equal(email ?? "", page.Field<Entry>("EmailEntry").Text ?? "");
            Assert.Contains("Locality Bole", Text(page, "Address"));
            Assert.Contains("Adama", Text(page, "Address"));
            var local = Local(owner.MemberId);
            Assert.Equal(locality, local.Locality);
            Assert.False(string.IsNullOrEmpty(local.HealthCenterName));
            Assert.Equal(local.HealthCenterName, Text(page, "HealthCenterName"));
        }

        [Fact]
        public void EditedNamesAreCheckedAndTitleCased()
        {
            var (first, second) = (TestSetup.Owner.FirstName, TestSetup.Owner.SecondName);
            var page = OpenSettings();
            var save = page.Field<Button>("SaveButton");
            Assert.False(Visible(save));

            TestSetup.Type(page, ("FirstName", "A1"));
            Assert.True(Visible(save));
            var mark = Mark();
            save.Click();
            Assert.Contains(Alerts(mark), a => a.Contains(AppStrings.FullNamePatternMatchFail));
            Assert.NotEqual("A1", HeadlessHost.Invoke(() => App.ActiveProfile.FirstName));

            TestSetup.Type(page, ("FirstName", "almaz"), ("SecondName", "w.gebre"));
            save.Click();
            Assert.Equal("Almaz", HeadlessHost.Invoke(() => App.ActiveProfile.FirstName));
            Assert.Equal("W.Gebre", HeadlessHost.Invoke(() => App.ActiveProfile.SecondName));
            Assert.Equal("Almaz", page.Field<Entry>("FirstName").Text);
            Assert.False(Visible(save));
            HeadlessHost.Invoke(() => { App.ActiveProfile.FirstName = first; App.ActiveProfile.SecondName = second; });
        }

        [Fact]
        public void TitleIsSetOnceFromTheAcceptedList()
        {
            var owner = TestSetup.Owner;
            var m = ServerMember(owner.MemberId);
            m.Title = null;
            Save(m);
            HeadlessHost.Invoke(() => App.ActiveProfile.Title = null);
            var page = OpenSettings();
            var save = page.Field<Button>("TitleSaveButton");

            TestSetup.Type(page, ("TitleEntry", "Sir"));
            var mark = Mark();
            save.Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains("Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr"))));
            Assert.True(string.IsNullOrEmpty(ServerMember(owner.MemberId).Title));

            TestSetup.Type(page, ("TitleEntry", "Dr."));
            save.Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains(AppStrings.TitleSuccessfullyUpdated))));
            Assert.Equal("Dr", ServerMember(owner.MemberId).Title);
            Assert.Equal("Dr", Local(owner.MemberId).Title);
            Assert.True(HeadlessHost.Invoke(() => page.Field<Entry>("TitleEntry").IsReadOnly));
        }

        [Fact]
        public void EmailIsCheckedSavedAndSentForVerification()
        {
            var owner = TestSetup.Owner;
            var m = ServerMember(owner.MemberId);
            m.Email = null;
            m.IsEmailVerified = false;
            Save(m);
            HeadlessHost.Invoke(() => { App.ActiveProfile.Email = null; App.ActiveProfile.IsEmailVerified = false; });
            var stamp = DateTime.UtcNow.Ticks;
            var taken = $"taken{stamp}@example.com";
            var mine = $"abebe{stamp}@example.com";
            var other = OtherMember(taken);
            var page = OpenSettings();
            var button = page.Field<Button>("EmailSaveButton");

            var mark = Mark();
            TestSetup.Type(page, ("EmailEntry", "abebe@example"));
            button.Click();
            TestSetup.Type(page, ("EmailEntry", taken));
            button.Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains(string.Format(AppStrings.EmailAddressIsUse, taken)))));
            Assert.Contains(Alerts(mark), a => a.Contains(string.Format(AppStrings.EmailAddressIsNotValid, "abebe@example")));

            TestSetup.Type(page, ("EmailEntry", mine));
            button.Click();
            Assert.True(HeadlessHost.WaitFor(() => button.Text == AppStrings.VerifyYourEmail));
            Assert.Equal(mine, Local(owner.MemberId).Email);

            // Another member took the address before it was verified.
            other.Email = mine;
            Save(other);
            mark = Mark();
            button.Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains(string.Format(AppStrings.EmailAddressIsUse, mine)))));
            Assert.DoesNotContain(mine, TestSetup.Mail());
            other.Email = taken;
            Save(other);

            button.Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains(AppStrings.PleaseResturnAfterVerifyingEmail))));
            m = ServerMember(owner.MemberId);
            Assert.Equal(mine, m.Email);
            Assert.Equal(1L, m.PendingUpdateFlags & 1L);
            Assert.Contains(mine, TestSetup.Mail());
        }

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
            Assert.Equal("am", Local(owner.MemberId).PreferredLanguage);

            page = OpenSettings();
            HeadlessHost.Invoke(() => page.Field<RadioButton>("enLanguage").IsChecked = true);
            Assert.True(HeadlessHost.WaitFor(() => AppSettings.PreferredLanguage == "en" && AppStrings.Culture.Name == "en"));
        }

        [Fact]
        public void ActivationCodesSetFlagsAndAClinicalAdminGrantsALevel()
        {
            var owner = TestSetup.Owner;
            SetFlags(owner.MemberId, 0);
            var page = OpenSettings();
            var mark = Mark();
            Submit(page, "1234 1234 1234 9999");
            Submit(page, "1234 1234 1234 1235");
            Assert.True(Eventually(() => Logs("IsClinician", owner.MemberId).Any()));
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(owner.MemberId).PermissionFlags);
            Assert.Single(Alerts(mark));

            var other = OtherMember(null);
            SetFlags(owner.MemberId, (long)PermissionFlag.IsClinicalAdmin);
            page = OpenSettings();
            Assert.True(AppSettings.IsClinicalAdmin);
            mark = Mark();
            Submit(page, owner.MemberId.ToString());
            Submit(page, "999999998");
            HeadlessHost.Answers.Enqueue(true);
            HeadlessHost.Answers.Enqueue("Level 2: Clinical");
            Submit(page, other.MemberId.ToString());
            Assert.True(Eventually(() => Logs("GrantingAccessPermissionByClinicalAdmin", other.MemberId).Any()));
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(other.MemberId).PermissionFlags);

            HeadlessHost.Answers.Enqueue(true);
            HeadlessHost.Answers.Enqueue("Level 3: Nurse & Related");
            Submit(page, other.MemberId.ToString());
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains("already has 'Level 2 (Clinician)'"))));
            Assert.Equal((long)PermissionFlag.IsClinician, ServerMember(other.MemberId).PermissionFlags);
            Assert.Contains(Alerts(mark), a => a.Contains("grant permission to yourself"));
            Assert.Contains(Alerts(mark), a => a.Contains("No user exists with User ID 999999998"));
            SetFlags(owner.MemberId, 0);
            App.IsClinician = false;
        }

        [Fact]
        public void ClinicalAdminReminderHidesAndRestoringTipsShowsItAgain()
        {
            var owner = TestSetup.Owner;
            SetFlags(owner.MemberId, (long)PermissionFlag.IsClinicalAdmin);
            AppSettings.IsClinicalAdminReminderHidden = false;
            HeadlessHost.Run(() => TipMessage.SetAsViewed("InitialTip", "en"));
            var page = OpenSettings();
            var vm = page.Field<SettingsPageViewModel>("ViewModel");
            Assert.True(vm.IsClinicalAdminInfoPanelVisible);

            var hide = page.Find<Label>(l => l.Text == "Hide");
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
        public void UpdateSwitchDemoModeLicenceCheckAndProfileButton()
        {
            var page = OpenSettings();
            var update = page.Field<Switch>("CheckUpdateToggleSwitch");
            var was = AppSettings.IsCheckUpdateEnabled;
            HeadlessHost.Invoke(() => update.IsToggled = !was);
            Assert.Equal(!was, AppSettings.IsCheckUpdateEnabled);

            // The platform's long-press effect flags the event and runs the bound command.
            var demo = AppSettings.IsDemoModeEnabled;
            var label = page.Find<Label>(l => l.Text == "Profile");
            for (int i = 0; i < 7; i++)
                HeadlessHost.Invoke(() => { App.IsTapHoldEvent = true; Effects.TapAndHold.GetCommand(label).Execute(null); });
            Assert.True(HeadlessHost.WaitFor(() => AppSettings.IsDemoModeEnabled != demo));

            var mark = Mark();
            page.Find<Button>(b => b.Text == "Check Windows License").Click();
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains("License does not exist")), 10));
            Assert.False(AppSettings.IsAppLisensedForUWP);
            Assert.Equal("NOT Licensed for Windows OS.", Text(page, "UWPLicenseStatementLabel"));

            // The switch page lists the other profiles of this phone.
            var added = new AddedMember { MemberId = 999999001, HostMemberId = AppSettings.HostMemberId, FirstName = "Boru", PreferredLanguage = "om" };
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.SaveItemAsync(added));
            HeadlessHost.Invoke(() => ((IMenuItemController)page.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            TestSetup.WaitForPage<ProfileSwitchPage>();
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.DeleteItemByMemberIdAsync(added.MemberId));
            AppSettings.IsDemoModeEnabled = demo;
            AppSettings.IsCheckUpdateEnabled = was;
        }

        /// <summary>A fresh shell of the enrolled owner, then its Settings tab once it has appeared.</summary>
        static SettingsPage OpenSettings()
        {
            var owner = TestSetup.Owner;
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//SettingsPage"));
            var page = TestSetup.WaitForPage<SettingsPage>();
            Assert.True(HeadlessHost.WaitFor(() => !page.Field<SettingsPageViewModel>("ViewModel").IsBusy), "settings still busy");
            return page;
        }

        static void Submit(SettingsPage page, string code)
        {
            TestSetup.Type(page, ("ValidationCode", code));
            var mark = Mark();
            page.Field<Button>("VeriCodeSaveButton").Click();
            HeadlessHost.WaitFor(() => Alerts(mark).Any(), 2);
        }

        /// <summary>Polls from the test thread, for conditions that call the app's async Db* classes.</summary>
        static bool Eventually(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; System.Threading.Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        static string Text(Page page, string label) => HeadlessHost.Invoke(() => page.Field<Label>(label).Text);

        static bool Visible(VisualElement v) => HeadlessHost.Invoke(() => v.IsVisible);

        static int Mark() { lock (HeadlessHost.Log) return HeadlessHost.Log.Count; }

        static List<string> Alerts(int mark) { lock (HeadlessHost.Log) return HeadlessHost.Log.Skip(mark).Where(l => l.StartsWith("[alert]")).ToList(); }

        static Member ServerMember(int id) => HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(id));

        static void Save(Member m) => Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(m, false)));

        static void SetFlags(int memberId, long flags)
        {
            var m = ServerMember(memberId);
            m.PermissionFlags = flags;
            Save(m);
        }

        static Member OtherMember(string email)
        {
            var id = 900000000 + (int)(DateTime.UtcNow.Ticks % 99999999);
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(new Member { MemberId = id, FirstName = "Lensa", LastName = "Gudina", Email = email }, true)));
            return ServerMember(id);
        }

        static AddedMember Local(int memberId) =>
            HeadlessHost.Run(() => DbLocalAddedMembers.Instance.GetAllItemsAsync()).First(a => a.MemberId == memberId);

        static List<SystemLog> Logs(string entry, int subjectId) =>
            HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync()).Where(l => l.EntryName == entry && l.SubjectId == subjectId).ToList();
    }
}
