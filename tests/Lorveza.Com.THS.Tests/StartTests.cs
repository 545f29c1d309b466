/*
 * Drives the app through the headless host to check two start-up behaviours: the back button on
 * HomePage asks the exit question and then exits, and two restarts of home navigation leave the
 * one-second tick raised about once a second.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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
            // Cleared because the host and its state are shared with every later test.
            HeadlessHost.ExitRequested = false;
        }

        [Fact]
        public void OneSecondTickRunsOnceAfterNavigationRestarts()
        {
            Assert.NotNull(TestSetup.Owner);
            for (int i = 0; i < 2; i++)
            {
                HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
                TestSetup.WaitForPage<HomePage>();
            }
            int ticks = 0;
            EventHandler counter = (s, e) => ticks++;
            var clock = Stopwatch.StartNew();
            AppShell.OnSecondTick += counter;
            // About five raises in five seconds give a ratio near 1; a second live timer would
            // give about 10 and a ratio near 2, outside the range.
            Thread.Sleep(5000);
            AppShell.OnSecondTick -= counter;
            // One raise per elapsed one-second interval, give or take the one in progress.
            Assert.InRange(ticks / clock.Elapsed.TotalSeconds, 0.5, 1.25);
        }
    }
}
