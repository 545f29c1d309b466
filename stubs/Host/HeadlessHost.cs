// Stand-in for the phone: what Android, MainActivity's Forms.Init and Xamarin.Forms' Android
// renderers do for the app, and no more. One main-thread loop runs BeginInvokeOnMainThread,
// Device.StartTimer and await continuations in order; the current ShellContent's page is created
// when the Shell's state changes, every page shown is platform-enabled so that alerts, action
// sheets and prompts reach the host, which prints each one and answers it from Answers (accept by
// default).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lorveza.Com.THS.Host
{
    public static class HeadlessHost
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;

        /// <summary>Answers to the next dialogs, in order: bool for alerts, string for action sheets and prompts.</summary>
        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        /// <summary>Every line the host printed: dialogs, pages shown, exit.</summary>
        public static List<string> Log { get; } = new List<string>();

        public static bool ExitRequested { get; set; }

        public static App App { get; private set; }

        public static void Print(string line)
        {
            lock (Log) Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Does what MainActivity.OnCreate does: Forms.Init, the device services, then new App(this).</summary>
        public static App Start()
        {
            App = Invoke(() =>
            {
                // The stand-in phone's display, as the platform would report it.
                App.ScreenWidth = 360; App.ScreenHeight = 780; App.ScaleFactor = 3;
                App.ScreenWidthInRawPixels = 1080; App.ScreenHeightInRawPixels = 2340; App.RawDpiX = App.RawDpiY = 400;
                var app = new App(typeof(HeadlessHost));
                // The page replaced as MainPage leaves the screen, and the new one comes up.
                app.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) (app.MainPage as IPageController)?.SendDisappearing(); };
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowMainPage(app); };
                app.ModalPushed += (s, e) => Show(e.Modal);
                ShowMainPage(app);
                return app;
            });
            return App;
        }

        static void EnsureMainThread()
        {
            lock (queue)
            {
                if (mainThread != null) return;
                // The platform's set-up is queued first, so whatever any thread queues later runs after it.
                queue.Add(() =>
                {
                    Device.PlatformServices = new PlatformServices();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<SystemResourcesProvider>();
                    DeviceServices.Register();
                    MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessHost), Page.AlertSignalName, OnAlert);
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HeadlessHost), Page.ActionSheetSignalName, OnActionSheet);
                    MessagingCenter.Subscribe<Page, PromptArguments>(typeof(HeadlessHost), Page.PromptSignalName, OnPrompt);
                    AppShell.EmulateBackPressed = () => Print("[back] the platform's back press");
                });
                mainThread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        try { action(); }
                        catch (Exception ex) { Print("[unhandled] " + ex); }
                    }
                }) { IsBackground = true, Name = "main" };
                mainThread.Start();
            }
        }

        /// <summary>Runs a function on the main thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (mainThread == null) EnsureMainThread();
            if (Thread.CurrentThread == mainThread) return func();
            var tcs = new TaskCompletionSource<T>();
            queue.Add(() => { try { tcs.SetResult(func()); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Runs an async function on the main thread and waits until it has finished.</summary>
        public static T Run<T>(Func<Task<T>> func) => Invoke(func).GetAwaiter().GetResult();

        public static void Run(Func<Task> func) => Invoke(func).GetAwaiter().GetResult();

        /// <summary>Waits, while the main thread works, until the condition holds on it.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (Invoke(condition)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public static Page CurrentPage => Invoke(() => CurrentPageOf(Application.Current?.MainPage));

        static Page CurrentPageOf(Page main)
        {
            if (main == null) return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null) return modal;
            return main is Shell shell ? shell.CurrentPage : main;
        }

        static void ShowMainPage(Application app)
        {
            if (!(app.MainPage is Shell shell))
            {
                if (app.MainPage != null) { Show(app.MainPage); ((IPageController)app.MainPage).SendAppearing(); }
                return;
            }
            Show(shell);
            shell.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrent(shell); };
            shell.DescendantAdded += (s, e) => { if (e.Element is Page p) Show(p); };
            // As on a phone, a navigation asked for while a page is being put on screen (from its
            // OnAppearing, say) is carried out once that is done, so the page appears only once.
            shell.Navigating += (s, e) => { if (showingContent && e.GetDeferral() is ShellNavigatingDeferral deferral) queue.Add(deferral.Complete); };
            ShowCurrent(shell);
            ((IPageController)shell).SendAppearing();
        }

        static bool showingContent;

        static void ShowCurrent(Shell shell)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content == null) return;
            showingContent = true;
            Page page;
            try { page = ((IShellContentController)content).GetOrCreateContent(); }
            finally { showingContent = false; }
            Show(page);
            Print($"[shown] {shell.CurrentState?.Location} {shell.CurrentPage?.GetType().Name ?? page.GetType().Name}");
        }

        static void Show(Page page)
        {
            if (page.IsPlatformEnabled) return;
            page.IsPlatformEnabled = true;
            // A tab that becomes current appears, and the one it replaces disappears.
            if (page is MultiPage<Page> tabs)
            {
                Page shownTab = tabs.CurrentPage;
                tabs.CurrentPageChanged += (s, e) =>
                {
                    if (shownTab != null) ((IPageController)shownTab).SendDisappearing();
                    shownTab = tabs.CurrentPage;
                    if (shownTab != null) { Show(shownTab); ((IPageController)shownTab).SendAppearing(); }
                };
            }
        }

        static T Next<T>(T defaultAnswer) => Answers.TryDequeue(out var answer) ? (T)answer : defaultAnswer;

        static void OnAlert(Page sender, AlertArguments args)
        {
            var answer = args.Accept != null && Next(true);
            Print($"[alert] {args.Title} | {args.Message} | {args.Accept}/{args.Cancel} -> {answer}");
            args.SetResult(answer);
        }

        static void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            var answer = Next(args.Buttons?.FirstOrDefault() ?? args.Cancel);
            Print($"[actionsheet] {args.Title} | {string.Join(", ", args.Buttons ?? Enumerable.Empty<string>())} -> {answer}");
            args.SetResult(answer);
        }

        static void OnPrompt(Page sender, PromptArguments args)
        {
            var answer = Next(args.InitialValue);
            Print($"[prompt] {args.Title} | {args.Message} -> {answer}");
            args.SetResult(answer);
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HostTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => queue.Add(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => queue.Add(action);
            public Ticker CreateTicker() => new HostTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, NamedSize.Header => 14, _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the host");
            public void OpenUriAction(Uri uri) => Xamarin.Essentials.Device.Opened.Add(uri.OriginalString);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => queue.Add(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }

            public void QuitApplication() => ExitRequested = true;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        }
    }
}
