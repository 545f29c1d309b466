using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorveza.Com.THS.Tests
{
    static class TestSetup
    {
        /// <summary>Each test run keeps its settings and local database in a folder of its own.</summary>
        [ModuleInitializer]
        internal static void FreshAppData() =>
            Environment.SetEnvironmentVariable("THS_APP_DATA", Directory.CreateTempSubdirectory("ths-tests-").FullName);

        /// <summary>The clinician activation code a deployment sets.</summary>
        [ModuleInitializer]
        internal static void DeploymentSettings() =>
            Environment.SetEnvironmentVariable("THS_CLINICIAN_CODE", "5151 2626 3737 4848");

        /// <summary>AppShell's one-second tick event, whose handlers the tests read and clear.</summary>
        internal static readonly FieldInfo SecondTick = typeof(AppShell).GetField(nameof(AppShell.OnSecondTick), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The app as the host starts it.</summary>
        internal static App App => HeadlessHost.App ?? HeadlessHost.Start();

        /// <summary>
        /// A new install on a new phone: an empty app-data folder (settings, secure storage and the
        /// local database), then the app's first start.
        /// </summary>
        internal static App FreshInstall()
        {
            HeadlessHost.Invoke(() =>
            {
                FreshAppData();
                // The local stores hold the database connection of the old folder.
                foreach (var store in new object[] { DbLocalAddedMembers.Instance, DbLocalMessages.Instance, DbLocalSettings.Instance })
                {
                    var type = store.GetType();
                    type.BaseType.GetField("_conn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    type.GetProperty("Instance").SetValue(null, Activator.CreateInstance(type, true));
                }
            });
            return Restart();
        }

        /// <summary>
        /// The app closes and a new process starts it: the app's statics start empty, the settings
        /// and the local database stay.
        /// </summary>
        internal static App Restart()
        {
            HeadlessHost.Invoke(() =>
            {
                // The closing app's page leaves the screen.
                (Application.Current?.MainPage as IPageController)?.SendDisappearing();
                App.ActiveProfile = null;
                App.BuildProfile = new AddedMember();
                // A new process: nothing listens to the app's tick yet.
                SecondTick.SetValue(null, null);
            });
            return HeadlessHost.Start();
        }

        /// <summary>
        /// The owner of this install, enrolled once through HomePage and EnrolPage as a new user does,
        /// and the active profile on a fresh HomePage (restored as the app does after another profile).
        /// </summary>
        internal static AddedMember Owner
        {
            get
            {
                if (AppSettings.HostMemberId == 0) return EnrolOwner();
                HeadlessHost.Answers.Clear();
                if (HeadlessHost.Invoke(() => App.ActiveProfile?.MemberId) != AppSettings.HostMemberId)
                    HeadlessHost.Run(() => Profile.RestoreOwnerProfile());
                else
                    HeadlessHost.Invoke(() => App.Instance.RestartHomeNavigation());
                WaitForPage<HomePage>();
                return HeadlessHost.Invoke(() => App.ActiveProfile);
            }
        }

        internal static AddedMember EnrolOwner(string firstName = "Abebe")
        {
            FreshInstall();
            var home = WaitForPage<HomePage>();
            // The server's health centres, put there as HomePage does on its first run on Windows.
            Assert.True(HeadlessHost.Run(() => Utils.UploadHealthCenters()));
            HeadlessHost.Invoke(() => home.Field<RadioButton>("enLanguage").IsChecked = true);
            home.Field<Button>("ChooseLanguageButton").Click();

            var enrol = WaitForPage<EnrolPage>();
            // The consent steps come first.
            for (int i = 0; i < 5 && !IsShown(enrol, "NameDetailsPanel"); i++)
            {
                enrol.Field<Button>("ButtonEnrolProceed").Click();
                HeadlessHost.WaitFor(() => IsShown(enrol, "NameDetailsPanel"), 3);
            }
            Type(enrol, ("FirstName", firstName), ("SecondName", "Kebede"), ("LastName", "Tola"));
            Proceed(enrol, "VitalStatPanel");
            HeadlessHost.Invoke(() =>
            {
                enrol.Field<RadioButton>("CalWestern").IsChecked = true;
                enrol.Field<RadioButton>("GenderMale").IsChecked = true;
            });
            Type(enrol, ("DoBDay", "28"), ("DoBMonth", "2"), ("DoBYear", "1980"), ("Weight", "70"), ("Height", "175"));
            Proceed(enrol, "AddressDetailsPanel");
            Type(enrol, ("ContactLocality", "Bole"), ("ContactDistrict", "Adama"), ("ContactZone", "East Shewa"), ("TelephoneNumber", "0911234567"));
            Proceed(enrol, "HealthCenterSelectionPanel");
            var centers = enrol.Field<Picker>("HealthCenter");
            Assert.True(HeadlessHost.WaitFor(() => centers.ItemsSource?.Count > 1), "no health centres to pick");
            HeadlessHost.Invoke(() => centers.SelectedIndex = 1);
            Proceed(enrol, "ToHomePagePanel", 60);
            Assert.True(AppSettings.HostMemberId > 0, "registration failed");
            enrol.Field<StackLayout>("ToHomePagePanel").Find<Button>(b => true).Click();
            WaitForPage<HomePage>();
            return HeadlessHost.Invoke(() => App.ActiveProfile);
        }

        /// <summary>A member put on the server only (a new id unless it has one), as an administrator would.</summary>
        internal static T NewMember<T>(T member) where T : Member
        {
            if (member.MemberId == 0)
                member.MemberId = Random.Shared.Next(300000001, 999999999);
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(member, true)));
            return member;
        }

        /// <summary>The profile as this phone's local table holds it, or null.</summary>
        internal static AddedMember Local(int memberId) => HeadlessHost.Run(() => DbLocalAddedMembers.Instance.GetItemByIdAsync(memberId));

        /// <summary>
        /// A call to the server stand-in that is not the app's (a path below its REST address, or a
        /// whole address such as a mailed link); the answer's text.
        /// </summary>
        internal static string Server(string path, HttpMethod method = null, string json = null)
        {
            using (var http = new HttpClient { BaseAddress = new Uri(string.Format(Constants.CONSTANT.RestUrl, "")) })
            {
                var request = new HttpRequestMessage(method ?? HttpMethod.Get, path);
                if (json != null)
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                var answer = http.SendAsync(request).Result;
                answer.EnsureSuccessStatusCode();
                return answer.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>The mail the server stand-in recorded instead of sending it (JSON).</summary>
        internal static string Mail() => Server("_mail");

        /// <summary>
        /// Runs the action on a phone without network for one of the app's Db* stores: every
        /// request of its REST client fails.
        /// </summary>
        internal static void Offline(object store, Action action)
        {
            var rest = store.GetType().GetField("_restService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store);
            var client = rest.GetType().GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance);
            var online = client.GetValue(rest);
            client.SetValue(rest, new HttpClient(new NoNetwork()));
            try
            {
                action();
            }
            finally
            {
                client.SetValue(rest, online);
            }
        }

        class NoNetwork : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                throw new HttpRequestException("no network");
        }

        /// <summary>Where the host's log stands now, to read what comes after.</summary>
        internal static int Mark()
        {
            lock (HeadlessHost.Log) return HeadlessHost.Log.Count;
        }

        /// <summary>The lines the host printed since the mark (dialogs, pages shown, exit).</summary>
        internal static List<string> Log(int mark = 0)
        {
            lock (HeadlessHost.Log) return HeadlessHost.Log.Skip(mark).ToList();
        }

        /// <summary>The alerts shown since the mark, as the host printed them.</summary>
        internal static List<string> Alerts(int mark = 0) => Log(mark).Where(l => l.StartsWith("[alert]")).ToList();

        /// <summary>Waits for an alert since the mark that contains the text.</summary>
        internal static void WaitForAlert(string text, int mark = 0, int seconds = 20) =>
            Assert.True(HeadlessHost.WaitFor(() => Alerts(mark).Any(a => a.Contains(text)), seconds), $"no alert \"{text}\"");

        /// <summary>
        /// Polls from the test's thread until the condition holds, for conditions that call the
        /// app's async Db* classes, which must not block the main thread.
        /// </summary>
        internal static void Eventually(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); Thread.Sleep(100))
                Assert.True(DateTime.UtcNow < end, "the condition did not come true");
        }

        /// <summary>A named view of a page: x:Name fields of XAML pages and the fields of code-built ones.</summary>
        internal static T Field<T>(this object page, string name) =>
            (T)HeadlessHost.Invoke(() => page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(page));

        internal static bool IsShown(Page page, string name) => HeadlessHost.Invoke(() => page.Field<VisualElement>(name).IsVisible);

        internal static void Type(Page page, params (string entry, string text)[] texts) => HeadlessHost.Invoke(() =>
        {
            foreach (var (entry, text) in texts)
                page.Field<InputView>(entry).Text = text;
        });

        /// <summary>EnrolPage's proceed button, then waits for the named panel of the next step.</summary>
        internal static void Proceed(Page enrol, string nextPanel, int seconds = 20)
        {
            enrol.Field<Button>("ButtonEnrolProceed").Click();
            Assert.True(HeadlessHost.WaitFor(() => enrol.Field<VisualElement>(nextPanel).IsVisible, seconds), $"{nextPanel} not shown");
        }

        /// <summary>The first view of type T in the tree below root that fits.</summary>
        internal static T Find<T>(this Element root, Func<T, bool> fits) where T : Element =>
            HeadlessHost.Invoke(() => Descendants(root).OfType<T>().FirstOrDefault(fits));

        static IEnumerable<Element> Descendants(Element root) =>
            ((IElementController)root).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        internal static void Click(this Button button) => HeadlessHost.Invoke(() => ((IButtonController)button).SendClicked());

        /// <summary>Waits until the host shows a page of type T, and returns it.</summary>
        internal static T WaitForPage<T>() where T : Page
        {
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage is T), $"{typeof(T).Name} not shown; shown: {HeadlessHost.CurrentPage}");
            var page = (T)HeadlessHost.CurrentPage;
            // HomePage has appeared once its OnAppearing, after its awaits, has joined the app's
            // one-second tick; a navigation restart before that would leave the old page ticking.
            if (page is HomePage)
                Assert.True(HeadlessHost.WaitFor(() => SecondTick.GetValue(null) is Delegate tick && tick.GetInvocationList().Any(d => d.Target == page)),
                    "HomePage has not appeared");
            return page;
        }
    }
}
