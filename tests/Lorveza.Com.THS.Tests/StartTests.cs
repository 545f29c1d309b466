using System.Linq;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsHomePageAndItsLanguageChoiceSetsTheInterfaceLanguage()
        {
            TestSetup.FreshInstall();
            var home = TestSetup.WaitForPage<HomePage>();
            Assert.Equal(1, AppSettings.AppRunTimesCount);
            Assert.True(App.IsInstallingApp);

            HeadlessHost.Invoke(() => home.Field<RadioButton>("amLanguage").IsChecked = true);
            home.Field<Button>("ChooseLanguageButton").Click();

            Assert.True(HeadlessHost.WaitFor(() => App.UserInterfaceLanguage == "am"));
            Assert.Equal("am", AppStrings.AppLanguage);

            // A later start of the app is no longer a first run.
            HeadlessHost.Start();
            Assert.Equal(2, AppSettings.AppRunTimesCount);
            Assert.False(App.IsInstallingApp);
            TestSetup.WaitForPage<HomePage>();
        }

        [Fact]
        public void BackOnHomePageAsksAndClosesTheApp()
        {
            Assert.NotNull(TestSetup.App);
            HeadlessHost.Answers.Clear();
            HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
            TestSetup.WaitForPage<HomePage>();
            int logged = HeadlessHost.Log.Count;
            HeadlessHost.Invoke(() => Shell.Current.SendBackButtonPressed());
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.Log.Skip(logged).Any(line => line.StartsWith("[exit]"))));
            Assert.Contains(HeadlessHost.Log.Skip(logged), line => line.StartsWith("[alert]") && line.Contains(AppStrings.AreYouSureToExit));
            HeadlessHost.ExitRequested = false;
        }

        [Theory]
        [InlineData("//MoreMenuPage", typeof(MoreMenuPage))]
        [InlineData("//SettingsPage", typeof(SettingsPage))]
        [InlineData("//MessageListPage", typeof(MessageListPage))]
        [InlineData("//AddProfilePage", typeof(AddProfilePage))]
        [InlineData("ProfileSwitchPage", typeof(ProfileSwitchPage))]
        [InlineData("SymptomReportPage", typeof(SymptomReportPage))]
        [InlineData("MoreCmdsPage?cmd=about", typeof(MoreCmdsPage))]
        [InlineData("MessageDetailPage", typeof(MessageDetailPage))]
        [InlineData("TechSupportPage", typeof(TechSupportPage))]
        // Without a signed-in clinician the dashboard sends the user to the More tab.
        [InlineData("CliniciansDashBoardPage", typeof(MoreMenuPage))]
        [InlineData("MapPage", typeof(MapPage))]
        [InlineData("AdminPage", typeof(AdminPage))]
        [InlineData("EnrolPage", typeof(EnrolPage))]
        public void EveryTabAndRouteOpensWithoutAnException(string route, System.Type page)
        {
            Assert.NotNull(TestSetup.Owner);
            HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
            TestSetup.WaitForPage<HomePage>();
            int logged = HeadlessHost.Log.Count;
            // A page with nothing to show may leave again by itself afterwards (the dashboard, the checklist).
            var shown = HeadlessHost.Run(async () => { await Shell.Current.GoToAsync(route); return Shell.Current.CurrentPage; });
            Assert.IsType(page, shown);
            System.Threading.Thread.Sleep(1500);
            Assert.DoesNotContain(HeadlessHost.Log.Skip(logged), line => line.StartsWith("[unhandled]"));
        }
    }
}
