/*
 * Hosts the Android launch activity for a Xamarin.Forms app. On creation it checks Google Play
 * services and posts a notification with a market link if they are missing or unusable, hooks the
 * global exception handlers, awaits Password.Validity, initializes Forms, Maps and Essentials,
 * starts a connectivity receiver, passes the display metrics to App and loads it. The receiver is
 * created in OnCreate and released in OnDestroy through the same application context, and its
 * event is forwarded to the INetworkStatus service. Unobserved and unhandled exceptions both
 * funnel into LogUnhandledException, which writes Fatal.log only under a debugger before reporting
 * through Utils.UnhandledException.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Lorveza.Com.THS.Commons;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content.PM;
using Plugin.Permissions;
using Lorveza.Com.THS.Interface;
using System;
using Android.Content;
using AndroidNet = Android.Net;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Environment = System.Environment;
using Log = Android.Util.Log;
using Lorveza.Com.THS.Constants;
using EventOutArgs = Lorveza.Com.THS.Commons.EventOutArgs;
using DateTime = System.DateTime;
using Lorveza.Com.THS.Utilities;

namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// Listing these configuration changes means rotation, resizing and UI mode switches are
    /// handled by the running activity instead of recreating it, so OnCreate and its one-time setup
    /// do not rerun for them.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/icon",
    Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate just after base.OnCreate, so it is null until the first activity has
        /// been created.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        internal string PnsHandleToken { get; set; }

        public static readonly string ChannelId = "Lorveza.Com.THS.Droid";

        private NetworkStatusBroadcastReceiver netStatusBroadcastReceiver;

        public bool IsNotificationRegistered = false;

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            // FormsAppCompatActivity reads these layout resources while it builds the tab bar and
            // toolbar, so they are assigned before base.OnCreate.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            Instance = this;

            if (!IsGooglePlayServicesInstalled())
            {
                // The flag set starts the store page as a fresh task with no history entry,
                // clearing anything already in that task.
                var intent = new Intent(Intent.ActionView)
                .AddFlags(ActivityFlags.NoHistory)
                .AddFlags(ActivityFlags.NewTask)
                .AddFlags(ActivityFlags.ClearTask)
                .AddFlags(ActivityFlags.ClearTop);
                intent.SetData(AndroidNet.Uri.Parse("market://details?id=" + "com.google.android.gms"));
                // CancelCurrent drops any earlier pending intent with request code 0 before
                // creating this one.
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.CancelCurrent);
                AndroidX.Core.App.NotificationCompat.Style style = new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText("Tap this notification to update google play services. Otherwise, the app may not work as expected. We encourage you to regularly update google play services for optimal performance.");
                AndroidX.Core.App.NotificationCompat.Builder builder = new AndroidX.Core.App.NotificationCompat.Builder(this)
                .SetContentTitle("Play Store")
                .SetContentText("Tap to update google integrity services.")
                .SetSmallIcon(Resource.Drawable.notify)
                .SetOnlyAlertOnce(true)
                .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights))
                .SetContentIntent(pendingIntent)
                .SetStyle(style)
                .SetAutoCancel(true);
                AndroidX.Core.App.NotificationManagerCompat notificationManager = AndroidX.Core.App.NotificationManagerCompat.From(this);
                Notification notification = builder.Build();
                // A random id makes each launch post its own notification rather than updating an
                // earlier one, so SetOnlyAlertOnce has no earlier notification to suppress.
                notificationManager.Notify(new Random().Next(), notification);
            }

            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            // The check is awaited before Forms.Init, so nothing below, including loading App,
            // runs until it completes; its result is discarded.
            _ = await Password.Validity(this);

            // Forms must be initialized before DependencyService is used in
            // RegisterNetworkStatusMonitor and before LoadApplication.
            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Register network status monitoring
            RegisterNetworkStatusMonitor();

            // Gives shared code a way to trigger the platform back behaviour directly, bypassing
            // any override on this activity.
            AppShell.EmulateBackPressed = base.OnBackPressed;
            // The display, read by App: its size in device-independent units, the scale, the raw pixels and dpi.
            var metrics = Resources.DisplayMetrics;
            // Dividing by Density converts pixels to device-independent units, truncated by the
            // cast: 1080 px at density 2.625 gives 411.
            App.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);
            App.ScaleFactor = metrics.Density;
            App.ScreenWidthInRawPixels = metrics.WidthPixels;
            App.ScreenHeightInRawPixels = metrics.HeightPixels;
            App.RawDpiX = metrics.Xdpi;
            App.RawDpiY = metrics.Ydpi;
            LoadApplication(new App(this));

            Utils.BannerPushMessage = "Welcome to THS!";

            // char.Parse accepts only a one-character string, so the setting is expected to hold a
            // single character, and the message is sent only when that character is a letter.
            if (!string.IsNullOrEmpty(Settings.PolicyLockedState) && char.IsLetter(char.Parse(Settings.PolicyLockedState)))
            {
                MessagingCenter.Send(Instance, "GoToPreviousPage", new EventOutArgs() { From = "TuggleStatusBar && Keyboard" });
            }
        }

        /// <summary>
        /// Records the installed services version in CONSTANT.GooglePlayServicesVersion, or "None"
        /// when the package cannot be read or has no version name, and returns true only when the
        /// availability query reports Success.
        /// </summary>
        private bool IsGooglePlayServicesInstalled()
        {
            PackageInfo pinfo = null;
            try
            {
                pinfo = PackageManager.GetPackageInfo("com.google.android.gms", PackageInfoFlags.Services);
                CONSTANT.GooglePlayServicesVersion = pinfo?.VersionName;
            }
            catch (Exception)
            {
                CONSTANT.GooglePlayServicesVersion = "None";
            }

            // pinfo stays null when GetPackageInfo throws, so this also covers the caught case.
            if (string.IsNullOrEmpty(pinfo?.VersionName))
            {
                CONSTANT.GooglePlayServicesVersion = "None";
                return false;
            }
            int queryResult = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (queryResult == Android.Gms.Common.ConnectionResult.Success)
            {
                return true;
            }
            if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                string errorString = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(queryResult);
            }
            return false;
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wrapping the original as the inner exception, with the handler name as the message,
            // lets the log show which hook caught it.
            LogUnhandledException(new Exception(nameof(TaskSchedulerOnUnobservedTaskException),
                unobservedTaskExceptionEventArgs.Exception));
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is cast with as, so a non-Exception object yields a wrapper with a
            // null inner exception.
            LogUnhandledException(new Exception(nameof(CurrentDomainOnUnhandledException),
                unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        /// <summary>
        /// Both exception hooks end here; the file write and device log happen only while a
        /// debugger is attached, and WriteAllText replaces any earlier Fatal.log rather than
        /// appending.
        /// </summary>
        internal async static void LogUnhandledException(Exception exception)
        {
            var isDebugging = Debugger.IsAttached;

            try
            {
                if (isDebugging)
                {
                    string errorFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fatal.log");
                    var errorMessage = $"Time: {DateTime.Now}\r\nError: Unhandled Exception\r\n{exception}";
                    File.WriteAllText(errorFilePath, errorMessage);
                    // Log to Android Device Logging.
                    Log.Error("Crash Report", errorMessage);
                }
            }
            catch
            {
                // just suppress any error logging exceptions
            }

            // Sits outside the try, so the report still runs when writing the file fails or when
            // no debugger is attached.
            await Utils.UnhandledException(exception, "RuntimePlatform", isDebugging);
        }
        
        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are removed from builds without the
        /// DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayCrashReport()
        {
            var errorFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fatal.log");

            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);
            // Shows the last Fatal.log contents; Clear deletes the file so the same report is not
            // shown again, while Close leaves it in place.
            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) =>
                {
                    File.Delete(errorFilePath);
                })
                .SetNegativeButton("Close", (sender, args) =>
                {
                    // User pressed no 
                })
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }

        protected override void OnDestroy()
        {
            // The receiver registered in OnCreate is released with this activity, so a new one
            // registers its own.
            DeregisterNetworkStatusMonitor();
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials requires permission results forwarded to it so its pending
            // permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The null check keeps a second call from registering another receiver; it is registered
        /// on the application context, so DeregisterNetworkStatusMonitor must unregister from that
        /// same context.
        /// </summary>
        private void RegisterNetworkStatusMonitor()
        {
            if (netStatusBroadcastReceiver == null)
            {
                netStatusBroadcastReceiver = new NetworkStatusBroadcastReceiver();
                netStatusBroadcastReceiver.ConnectionStatusChanged += DependencyService.Get<INetworkStatus>().OnNetworkStatusChanged;
                Android.App.Application.Context.RegisterReceiver(netStatusBroadcastReceiver, new IntentFilter(AndroidNet.ConnectivityManager.ConnectivityAction));
            }
        }

        private void DeregisterNetworkStatusMonitor()
        {
            if (netStatusBroadcastReceiver != null)
            {
                Android.App.Application.Context.UnregisterReceiver(netStatusBroadcastReceiver);
                // The handler is detached after unregistering and the field cleared, so a later
                // RegisterNetworkStatusMonitor creates and subscribes a fresh receiver.
                netStatusBroadcastReceiver.ConnectionStatusChanged -= DependencyService.Get<INetworkStatus>().OnNetworkStatusChanged;
                netStatusBroadcastReceiver = null;
            }
        }
    }
}
