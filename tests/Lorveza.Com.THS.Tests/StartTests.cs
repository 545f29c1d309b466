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
    }
}
