using System.Linq;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class StartTests
    {
        [Fact]
        public void BackOnHomePageAsksAndClosesTheApp()
        {
            Assert.NotNull(TestSetup.App);
            HeadlessHost.Answers.Clear();
            HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
            TestSetup.WaitForPage<HomePage>();
            int mark = TestSetup.Mark();
            HeadlessHost.Invoke(() => Shell.Current.SendBackButtonPressed());
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.Log(mark).Any(line => line.StartsWith("[exit]"))));
            Assert.Contains(TestSetup.Alerts(mark), line => line.Contains(AppStrings.AreYouSureToExit));
            HeadlessHost.ExitRequested = false;
        }
    }
}
