using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
                App.ActiveProfile = null;
                App.BuildProfile = new AddedMember();
                // A new process: nothing listens to the app's tick yet.
                typeof(AppShell).GetField(nameof(AppShell.OnSecondTick), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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
            var centres = enrol.Field<Picker>("HealthCenter");
            Assert.True(HeadlessHost.WaitFor(() => centres.ItemsSource?.Count > 1), "no health centres to pick");
            HeadlessHost.Invoke(() => centres.SelectedIndex = 1);
            Proceed(enrol, "ToHomePagePanel", 60);
            Assert.True(AppSettings.HostMemberId > 0, "registration failed");
            enrol.Field<StackLayout>("ToHomePagePanel").Find<Button>(b => true).Click();
            WaitForPage<HomePage>();
            return HeadlessHost.Invoke(() => App.ActiveProfile);
        }

        /// <summary>The mail the server stand-in recorded instead of sending it (JSON).</summary>
        internal static string Mail()
        {
            using (var http = new System.Net.Http.HttpClient())
                return http.GetStringAsync(string.Format(Constants.CONSTANT.RestUrl, "_mail")).Result;
        }

        /// <summary>A named view of a page: x:Name fields of XAML pages and the fields of code-built ones.</summary>
        internal static T Field<T>(this object page, string name) =>
            (T)HeadlessHost.Invoke(() => page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(page));

        internal static bool IsShown(Page page, string name) => HeadlessHost.Invoke(() => page.Field<VisualElement>(name).IsVisible);

        internal static void Type(Page page, params (string entry, string text)[] texts) =>
            HeadlessHost.Invoke(() => { foreach (var (entry, text) in texts) page.Field<InputView>(entry).Text = text; });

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
                Assert.True(HeadlessHost.WaitFor(() => typeof(AppShell).GetField(nameof(AppShell.OnSecondTick), BindingFlags.NonPublic | BindingFlags.Static)
                    .GetValue(null) is Delegate tick && tick.GetInvocationList().Any(d => d.Target == page)), "HomePage has not appeared");
            return page;
        }
    }
}
