using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorveza.Com.THS.Host;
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

        /// <summary>The app as the host starts it; the first call is the first run after install.</summary>
        internal static App App => HeadlessHost.App ?? HeadlessHost.Start();

        internal static T Find<T>(this Element root, string name) where T : Element =>
            HeadlessHost.Invoke(() => root.FindByName<T>(name));

        /// <summary>The first view of type T in the page's tree (code-built pages have no names) that fits.</summary>
        internal static T Find<T>(this Element root, Func<T, bool> fits) where T : Element =>
            HeadlessHost.Invoke(() => Descendants(root).OfType<T>().FirstOrDefault(fits));

        static IEnumerable<Element> Descendants(Element root) =>
            ((IElementController)root).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        internal static void Click(this Button button) => HeadlessHost.Invoke(() => ((IButtonController)button).SendClicked());

        /// <summary>Waits until the host shows a page of type T, and returns it.</summary>
        internal static T WaitForPage<T>() where T : Page
        {
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.CurrentPage is T), $"{typeof(T).Name} not shown; shown: {HeadlessHost.CurrentPage}");
            return (T)HeadlessHost.CurrentPage;
        }
    }
}
