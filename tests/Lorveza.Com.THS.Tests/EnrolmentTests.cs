using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Storage;
using Lorveza.Com.THS.Storage.Interfaces;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class EnrolmentTests
    {
        [Fact]
        public void FirstRunOffersTheLanguagesRefusesTabsAndLeadsToEnrolment()
        {
            TestSetup.FreshInstall();
            var home = TestSetup.WaitForPage<HomePage>();
            Assert.Equal(1, AppSettings.AppRunTimesCount);
            Assert.True(App.IsInstallingApp);
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(home, "LanguagePanel")), "no language choice");
            Assert.All(new[] { "omLanguage", "amLanguage", "enLanguage" }, name => Assert.True(TestSetup.IsShown(home, name)));

            // Until set-up is complete a tap on another tab is refused.
            TapTab("SettingsPage");
            Assert.Equal("//HomePage", Location());

            HeadlessHost.Invoke(() => home.Field<RadioButton>("omLanguage").IsChecked = true);
            home.Field<Button>("ChooseLanguageButton").Click();

            // With no owner yet, HomePage pushes the wizard itself (AddProfilePage is the way in
            // only once an owner exists).
            var enrol = TestSetup.WaitForPage<EnrolPage>();
            Assert.Equal("//HomePage/EnrolPage", Location());
            Assert.Equal("om", App.BuildProfile.PreferredLanguage);
            Assert.Equal("om", App.UserInterfaceLanguage);
            Assert.Equal("om", AppStrings.AppLanguage);
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(enrol, "ConsentPanelPilot")), "the wizard does not start with the pilot consent");
            // The wizard shows the Afaan Oromoo resource's texts.
            var title = AppStrings.ResourceManager.GetString("PilotStudyTermsTitle", new CultureInfo("om"));
            Assert.NotEqual(AppStrings.ResourceManager.GetString("PilotStudyTermsTitle", CultureInfo.InvariantCulture), title);
            Assert.NotNull(enrol.Find<Label>(l => l.Text == title));
        }

        [Fact]
        public void NewUserEnrolsAsOwnerOnTheServerAndTheDevice()
        {
            // A phone south and west of the equator and the meridian.
            var position = Xamarin.Essentials.Device.Position;
            Xamarin.Essentials.Device.Position = new Xamarin.Essentials.Location(-8.5479387, -39.2752768) { Accuracy = 10 };
            var owner = TestSetup.EnrolOwner("Chaltu");
            Xamarin.Essentials.Device.Position = position;
            // The HomePage shown after the enrolment is the only one on the app's one-second tick.
            var tick = (Delegate)TestSetup.SecondTick.GetValue(null);
            Assert.Equal(new object[] { HeadlessHost.CurrentPage }, tick.GetInvocationList().Select(d => d.Target));

            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(AppSettings.HostMemberId));
            Assert.Equal(("Chaltu", "Kebede", "28/2/1980", (byte)1), (onServer.FirstName, onServer.SecondName, onServer.DateOfBirth, onServer.Gender));
            Assert.Equal("091 123 4567", onServer.TelNumber);
            Assert.Equal(0, onServer.HostMemberId);
            Assert.Equal((-8.5479387, -39.2752768), (onServer.LocationLatitude, onServer.LocationLongitude));
            // The centre picked (the second of the server's list) is the one stored.
            var center = HeadlessHost.Run(() => DbHealthCenters.Instance.GetKeyedHealthCentersAsync(string.Empty)).Item1[1];
            Assert.Contains($"[{onServer.HealthCenterId}]", center);
            // The id was drawn from the generator: the next one it hands out follows it.
            Assert.Equal(owner.MemberId, onServer.MemberId);
            Assert.Equal(onServer.MemberId + 1, UniqueIdGenerator.Instance.NextId("ths-members"));

            var local = TestSetup.Local(onServer.MemberId);
            Assert.Equal(("Chaltu", 0, onServer.HealthCenterId), (local.FirstName, local.HostMemberId, local.HealthCenterId));
            Assert.True(AppSettings.IsProfileSetupCompleted);

            var logs = HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync());
            var log = Assert.Single(logs, l => l.SubjectId == onServer.MemberId);
            Assert.Equal("MemberAccountCreation [en]", log.EntryName);
            Assert.False(log.IsFailedAction);
        }

        [Fact]
        public void OwnersWizardShowsItsFirstTipAndRefusesBadInput()
        {
            TestSetup.FreshInstall();
            var enrol = ToNameStep();
            // The owner's first tip shows in the banner and is remembered.
            Assert.True(HeadlessHost.WaitFor(() => IsTipShown(enrol, "I Will Help You With Tips!")), "no initial tip");
            TestSetup.Eventually(() => HeadlessHost.Run(() => DbLocalSettings.Instance.IsItemKeyExists("en-InitialTip")));

            TestSetup.Proceed(enrol, "NameDetailsPanel");
            Assert.True(TestSetup.IsShown(enrol, "ErrorLabelFirstName"));
            Assert.False(AppSettings.IsNameCompleted);
            TestSetup.Type(enrol, ("FirstName", "Almaz"), ("SecondName", "Bekele"));
            TestSetup.Proceed(enrol, "VitalStatPanel");

            // Everything but the gender: the step is refused.
            HeadlessHost.Invoke(() => enrol.Field<RadioButton>("CalJulian").IsChecked = true);
            TestSetup.Type(enrol, ("DoBDay", "5"), ("DoBMonth", "13"), ("DoBYear", "2012"), ("Weight", "60"), ("Height", "160"));
            TestSetup.Proceed(enrol, "VitalStatPanel");
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(enrol, "VitalStatEntryIsIncomplete"), 5));
            Assert.True(TestSetup.IsShown(enrol, "ErrorLabelGender"));
            // The weight typed last completes the entries, and the banner goes.
            TestSetup.Type(enrol, ("Weight", "61"));
            Assert.False(TestSetup.IsShown(enrol, "VitalStatEntryIsIncomplete"));
            TestSetup.Type(enrol, ("DoBDay", ""));

            // Nothing typed for the day: its error label shows, and goes once the day is typed.
            HeadlessHost.Invoke(() =>
            {
                enrol.Field<RadioButton>("CalJulian").IsChecked = true;
                enrol.Field<RadioButton>("GenderFemale").IsChecked = true;
            });
            TestSetup.Type(enrol, ("DoBMonth", "13"), ("DoBYear", "2012"), ("Weight", "700"), ("Height", "160"));
            TestSetup.Proceed(enrol, "VitalStatPanel");
            Assert.True(TestSetup.IsShown(enrol, "ErrorLabelDateOfBirth"));
            TestSetup.Type(enrol, ("DoBDay", "6"));
            Assert.False(TestSetup.IsShown(enrol, "ErrorLabelDateOfBirth"));

            // Ethiopian 2012 has no sixth day of Pagume, and 700 kg is out of range.
            var mark = TestSetup.Mark();
            TestSetup.Proceed(enrol, "VitalStatPanel");
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.Alerts(mark).Count >= 2));
            var shown = TestSetup.Alerts(mark);
            Assert.Contains("2012", shown[0]);
            Assert.Contains("weight", shown[1].ToLower());
            Assert.False(AppSettings.IsVitalStatCompleted);

            TestSetup.Type(enrol, ("DoBDay", "5"), ("Weight", "60"));
            TestSetup.Proceed(enrol, "AddressDetailsPanel");
            Assert.Equal("5/13/2012", App.BuildProfile.DateOfBirth);

            // No locality or town and an empty telephone number are refused with their labels;
            // the town's label goes once a town is typed.
            TestSetup.Type(enrol, ("ContactDistrict", "Adama"), ("ContactZone", "East Shewa"), ("TelephoneNumber", ""));
            HeadlessHost.Invoke(() => enrol.Field<Picker>("ContactRegion").SelectedIndex = 2);
            TestSetup.Proceed(enrol, "AddressDetailsPanel");
            // The step shown again keeps the region chosen.
            Assert.True(HeadlessHost.WaitFor(() => enrol.Field<Button>("ButtonEnrolProceed").IsVisible));
            Assert.Equal((2, 2), (HeadlessHost.Invoke(() => enrol.Field<Picker>("ContactRegion").SelectedIndex), AppSettings.RegionIndex));
            Assert.True(TestSetup.IsShown(enrol, "ErrorLabelTelephone"));
            Assert.True(TestSetup.IsShown(enrol, "ErrorLabelTown"));
            TestSetup.Type(enrol, ("ContactCityOrTown", "Adama"));
            Assert.False(TestSetup.IsShown(enrol, "ErrorLabelTown"));
            Assert.False(AppSettings.IsContactDetailsCompleted);
            // Every entry filled, the banner goes.
            TestSetup.Type(enrol, ("ContactHouseNo", "12"), ("TelephoneNumber", "0911234567"));
            Assert.False(TestSetup.IsShown(enrol, "ContactEntryIsIncomplete"));

            // A registration whose member id cannot be drawn is told as failed.
            Assert.True(HeadlessHost.Run(() => Utils.UploadHealthCenters()));
            TestSetup.Proceed(enrol, "HealthCenterSelectionPanel");
            var centers = enrol.Field<Picker>("HealthCenter");
            Assert.True(HeadlessHost.WaitFor(() => centers.ItemsSource?.Count > 1));
            HeadlessHost.Invoke(() => centers.SelectedIndex = 1);
            var generator = typeof(UniqueIdGenerator).GetProperty(nameof(UniqueIdGenerator.Instance));
            var ids = UniqueIdGenerator.Instance;
            generator.SetValue(null, new UniqueIdGenerator(new NoIdStore()));
            try
            {
                TestSetup.Proceed(enrol, "ToHomePagePanel", 60);
            }
            finally
            {
                generator.SetValue(null, ids);
            }
            Assert.Equal(AppStrings.RegistrationUnSuccessful, HeadlessHost.Invoke(() => enrol.Field<Label>("RegistrationStatusLabel").Text));
            Assert.Equal(0, AppSettings.HostMemberId);
        }

        /// <summary>An id store that cannot be reached.</summary>
        class NoIdStore : IOptimisticDataStore
        {
            public bool Init() => false;
            public string GetData(string blockName) => throw new NotSupportedException();
            public Task<string> GetDataAsync(string blockName) => throw new NotSupportedException();
            public bool TryOptimisticWrite(string blockName, string data) => throw new NotSupportedException();
            public Task<bool> TryOptimisticWriteAsync(string blockName, string data) => throw new NotSupportedException();
        }

        [Fact]
        public void HomeShowsTheOwnerAndARestartIsALaterRunWithThatProfile()
        {
            var owner = TestSetup.EnrolOwner("Lensa");
            var home = TestSetup.WaitForPage<HomePage>();
            AssertHomeShowsOwner(home, "Lensa");

            TestSetup.Restart();
            home = TestSetup.WaitForPage<HomePage>();
            Assert.Equal(2, AppSettings.AppRunTimesCount);
            Assert.False(App.IsInstallingApp);
            AssertHomeShowsOwner(home, "Lensa");
            Assert.Equal(owner.MemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));
            Assert.False(TestSetup.IsShown(home, "LanguagePanel"));
        }

        [Fact]
        public void OwnerAddsAHouseholdMemberInAnotherLanguageAndTheTelephoneTipShows()
        {
            var owner = TestSetup.EnrolOwner();
            var enrol = StartAddingMember("om");
            // The change of language restarted the shell in that language, which came back to the
            // wizard through AddProfilePage (//AddProfilePage?param=EnrolPage, then EnrolPage).
            Assert.Equal("//AddProfilePage/EnrolPage", Location());
            Assert.Equal("om", App.UserInterfaceLanguage);
            TestSetup.Type(enrol, ("FirstName", "Gadise"), ("SecondName", "Abebe"), ("LastName", "Tola"));
            TestSetup.Proceed(enrol, "VitalStatPanel");
            HeadlessHost.Invoke(() =>
            {
                enrol.Field<RadioButton>("CalJulian").IsChecked = true;
                enrol.Field<RadioButton>("GenderFemale").IsChecked = true;
            });
            TestSetup.Type(enrol, ("DoBDay", "6"), ("DoBMonth", "13"), ("DoBYear", "2011"), ("Weight", "30"), ("Height", "130"));
            TestSetup.Proceed(enrol, "AddressDetailsPanel");

            // The telephone tip for an added person shows in the banner, and is remembered.
            Assert.True(HeadlessHost.WaitFor(() => IsTipShown(enrol, "Gorssa Lak. Talafoona")), "no telephone tip");
            TestSetup.Eventually(() => HeadlessHost.Run(() => DbLocalSettings.Instance.IsItemKeyExists("om-AddTelNum")));
            TestSetup.Type(enrol, ("ContactLocality", "Bole"), ("ContactDistrict", "Adama"), ("ContactZone", "East Shewa"), ("TelephoneNumber", "251911234568"));
            // The person being built still holds the owner's health centre, so that step is passed.
            TestSetup.Proceed(enrol, "ToHomePagePanel", 60);

            var added = HeadlessHost.Invoke(() => App.ActiveProfile);
            Assert.NotEqual(owner.MemberId, added.MemberId);
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(added.MemberId));
            Assert.Equal(("Gadise", "Tola", "6/13/2011", owner.MemberId, "om"), (onServer.FirstName, onServer.LastName, onServer.DateOfBirth, onServer.HostMemberId, onServer.PreferredLanguage));
            Assert.Equal(("+251 91 123 4568", owner.HealthCenterId), (onServer.TelNumber, onServer.HealthCenterId));
            Assert.Equal(owner.MemberId, TestSetup.Local(added.MemberId).HostMemberId);
            Assert.Equal(owner.MemberId, AppSettings.HostMemberId);
            Assert.False(AppSettings.HasStartedAddingProfile);
        }

        [Fact]
        public void CancellingAnAddedMemberLeavesNothingBehind()
        {
            var owner = TestSetup.EnrolOwner();
            int profiles = HeadlessHost.Run(() => DbLocalAddedMembers.Instance.GetProfileCount());
            int members = HeadlessHost.Run(() => DbMembers.Instance.GetMembersAsync()).Count;
            var enrol = StartAddingMember("en");
            TestSetup.Type(enrol, ("FirstName", "Dawit"), ("SecondName", "Abebe"));
            TestSetup.Proceed(enrol, "VitalStatPanel");

            enrol.Field<Button>("ButtonEnrolCancel").Click();
            Assert.True(HeadlessHost.WaitFor(() => App.ActiveProfile.MemberId == owner.MemberId && !App.IsAddMemberCancelled), "the owner is not back");
            AssertHomeShowsOwner(TestSetup.WaitForPage<HomePage>(), owner.FirstName);
            Assert.True(AppSettings.IsProfileSetupCompleted);
            Assert.False(AppSettings.HasStartedAddingProfile);
            Assert.Equal(profiles, HeadlessHost.Run(() => DbLocalAddedMembers.Instance.GetProfileCount()));
            Assert.Equal(members, HeadlessHost.Run(() => DbMembers.Instance.GetMembersAsync()).Count);
        }

        /// <summary>The owner's wizard of a fresh install, up to its name step.</summary>
        static EnrolPage ToNameStep()
        {
            var home = TestSetup.WaitForPage<HomePage>();
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(home, "LanguagePanel")));
            HeadlessHost.Invoke(() => home.Field<RadioButton>("enLanguage").IsChecked = true);
            home.Field<Button>("ChooseLanguageButton").Click();
            var enrol = TestSetup.WaitForPage<EnrolPage>();
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(enrol, "ConsentPanelPilot")));
            TestSetup.Proceed(enrol, "ConsentPanelUsage");
            TestSetup.Proceed(enrol, "NameDetailsPanel");
            return enrol;
        }

        /// <summary>From AddProfilePage through the language and consent steps to the name step.</summary>
        static EnrolPage StartAddingMember(string language)
        {
            OpenAddProfilePage().Field<Button>("ButtonEnrolProceed").Click();
            var enrol = TestSetup.WaitForPage<EnrolPage>();
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(enrol, "LanguagePanel")), "no language step");
            HeadlessHost.Invoke(() => enrol.Field<RadioButton>(language + "Language").IsChecked = true);
            enrol.Field<Button>("ButtonEnrolProceed").Click();
            // Another language than the owner's restarts the shell and with it the wizard.
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage is EnrolPage e && TestSetup.IsShown(e, "ConsentPanelUsage")), "no consent step");
            enrol = (EnrolPage)HeadlessHost.CurrentPage;
            // The privacy box must be ticked for an added person.
            TestSetup.Proceed(enrol, "ConsentPanelUsage");
            Assert.True(TestSetup.IsShown(enrol, "DataPrivacyConfirmErrorLabel"));
            HeadlessHost.Invoke(() => enrol.Field<StackLayout>("ConsentPanelUsage").Find<CheckBox>(c => true).IsChecked = true);
            TestSetup.Proceed(enrol, "NameDetailsPanel");
            return enrol;
        }

        /// <summary>
        /// The AddProfile tab, tapped as the tab bar does. The page may first switch back to the
        /// owner (restarting the shell when that changes the language), so the page that ends up
        /// showing its buttons is returned.
        /// </summary>
        static AddProfilePage OpenAddProfilePage()
        {
            TapTab("AddProfilePage");
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage is AddProfilePage a && a.Field<Button>("ButtonEnrolProceed").IsVisible), "AddProfilePage stays blank");
            return (AddProfilePage)HeadlessHost.CurrentPage;
        }

        static void TapTab(string route) => HeadlessHost.Invoke(() =>
        {
            var item = Shell.Current.CurrentItem;
            ((IShellItemController)item).ProposeSection(item.Items.First(s => s.CurrentItem.Route == route));
        });

        /// <summary>The banner (AppShell's message frame, put on the page when shown) with that title.</summary>
        static bool IsTipShown(Page page, string title) =>
            HeadlessHost.Invoke(() => page.Find<Label>(l => l.Text == title)?.Parent?.Parent is VisualElement banner && banner.IsVisible);

        static string Location() => HeadlessHost.Invoke(() => Shell.Current.CurrentState.Location.OriginalString);

        static void AssertHomeShowsOwner(HomePage home, string firstName)
        {
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.IsShown(home, "DailyReportPanel")), "no daily-report panel");
            Assert.True(TestSetup.IsShown(home, "SinceLastDailyReportPanel"));
            Assert.Contains(firstName, HeadlessHost.Invoke(() => home.Title));
            // The owner shows as the person icon in the header.
            Assert.Equal("person", HeadlessHost.Invoke(() => home.Field<ToolbarItem>("ProfileToolBarItem").IconImageSource?.ToString()?.Replace("File: ", "")));
        }
    }
}
