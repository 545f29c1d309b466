/*
 * Holds the application's shared state as static properties and prepares it when the App is
 * constructed, before the first page is shown. The constructor picks the logging setting from the
 * platform, then runs start-up setup, which counts runs in AppSettings and treats the first run as
 * an install, builds device description strings, staggers later countdowns and works out a screen
 * diagonal. It then sets the UI culture from the preferred language and replaces MainPage with a
 * new shell. The static screen fields are read during construction, so values meant for them have
 * to be in place before App is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Essentials;

using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Strings;

namespace Lorveza.Com.THS
{
	public partial class App : Application
    {
        /// <summary>
        /// Casts Application.Current, so it throws InvalidCastException if the current application
        /// is not this App.
        /// </summary>
        public static App Instance => (App)Current;

        #region: AppToBe globals
        public static Stopwatch Timer = new Stopwatch();

        public bool IsStartUp { get; set; } = true;
        public static CultureInfo DateFormatCultureInfo { get; set; }

        public static bool IsAdminMenuCreated { get; set; }
        public static bool IsAppStartUp { get; set; }

        public static bool IsInstallingApp { get; set; }
        public static bool IsAppStartUp2 { get; set; }
        public static bool IsReRunnigEnrol { get; set; } = false;

        public static bool IsFixingFailedInstallation { get; set; }
        public static string IsToNavigateToAddProfilePage { get; set; } = string.Empty;
        public static bool IsAddMemberCancelled { get; set; } = false;
        public static bool IsAddProfileUnsuccessful { get; set; }

        public static bool IsGlobalTimerStarted { get; set; }
        public int NetProblemEventCount { get; set; }

        public static bool IsPushNotificationRegistered { get; set; }

        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }
        public static double ScreenWidthInRawPixels { get; set; }
        public static double ScreenHeightInRawPixels { get; set; }
        public static double RawDpiX { get; set; }
        public static double RawDpiY { get; set; }
        public static double ScaleFactor { get; set; }
        public static double DisplaySize { get; set; }
        public static string DisplayRes { get; private set; }

        public static string DeviceOsAndVer { get; private set; }

        public static string DeviceModel { get; private set; }

        public bool IsLanguageSettingChanged { get; set; }

        public static bool IsTapHoldEvent { get; set; }
        public static bool IsTipFrameDismissed { get; set; }
        public static bool IsReturningToListing { get; set; }

        public static string UserInterfaceLanguage { get; set; }

        /// <summary>
        /// On UWP the version string goes through the ToVersionString extension, and on other
        /// platforms it is used unchanged.
        /// </summary>
        public static string VersionString { get; } = DeviceInfo.Platform == DevicePlatform.UWP 
                                                    ? AppInfo.VersionString.ToVersionString()
                                                    : AppInfo.VersionString;
        /// <summary>
        /// On platforms other than UWP the build string is parsed with Convert.ToInt32, which
        /// throws during type initialization if that string is not an integer.
        /// </summary>
        public static int VersionNumber { get; } = DeviceInfo.Platform == DevicePlatform.UWP 
                                                    ? AppInfo.VersionString.ToVersionInteger() 
                                                    : Convert.ToInt32(AppInfo.BuildString);

        public static DateTime DateTimeNetConnectionLastChecked { get; set; } = DateTime.MinValue;
        public static DateTime DateTimeNetProblemLastPrompted { get; set; } = DateTime.UtcNow;


        public static string ProductName { get; } = "FayyaaKo";
        public static int ProductId { get; } = 2040;
        #endregion

        public static bool UseMockDataStore = false;

        public static bool IsClinicianPlus { get; set; } = false;

        public static bool IsClinician { get; set; } = false;

        public static bool IsWindowsLicenseChecked { get; set; } = false;

        /// <summary>
        /// All countdowns start at -1, and StartupInit gives four of them positive values only on
        /// runs after the first. CountDownForDemo is not changed here.
        /// </summary>
        public static int CountDownForDemo { get; set; } = -1;
        public static int CountDownToMessageCheck { get; set; } = -1;
        public static int CountDownToVersionCheck { get; set; } = -1;
        public static int CountDownToSystemCheck { get; set; } = -1;
        public static int CountDownToUpdateCheck { get; set; } = -1;


        /// <summary>
        /// Null until StartupInit fills it with three language codes mapped to 0, 1 and 2.
        /// </summary>
        public static Dictionary<string, int> LocalizationIndex { get; private set; }

        public static LocalMessage CurrentMessage { get; set; } 

        public ObservableCollection<ProfileItem> AddedProfileList { get; set; }

        public static AddedMember ActiveProfile { get; set; }

        /// <summary>
        /// Starts as a new empty member, while ActiveProfile starts as null.
        /// </summary>
        public static AddedMember BuildProfile { get; set; } = new AddedMember();

        public static bool IsLogEnabled { get; set; }
        public static bool IsWindowsLogEnabled { get; set; } = true;
        public static bool IsAndroidLogEnabled { get; set; } = false;


        /// <summary>
        /// The platform's start-up (MainActivity, or the host that stands in for it) hands itself in.
        /// </summary>
        public App(object platformHost)
        {
            InitializeComponent();

            // Logging is on only on UWP with IsWindowsLogEnabled or on Android with
            // IsAndroidLogEnabled. With the defaults only Windows logs, and any other platform
            // leaves it false.
            IsLogEnabled = (DeviceInfo.Platform == DevicePlatform.UWP && IsWindowsLogEnabled) ||
                           (DeviceInfo.Platform == DevicePlatform.Android && IsAndroidLogEnabled);
            
            // StartupInit runs first because SetUiLanguage reads AppSettings.PreferredLanguage,
            // which a first run sets to "en".
            StartupInit();
            RestartHomeNavigation(true, true);
        }



        protected override void OnStart()
        {
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }


        
        private void StartupInit()
        {
            VersionTracking.Track();

            AppSettings.IsAppLisensedForUWP = false;

            IsAppStartUp = true;
            AppSettings.StartUpDateTime = DateTime.UtcNow;
            // The install date is written only while it is still MinValue, so it keeps the time of
            // the first start.
            if (AppSettings.DateTimeAppInstalled == DateTime.MinValue)
            {
                AppSettings.DateTimeAppInstalled = AppSettings.StartUpDateTime;
            }
            AppSettings.AppRunTimesCount++;
            // The count is incremented before this test, so the first launch gives 1 and
            // IsInstallingApp true, and the second launch gives 2.
            IsInstallingApp = AppSettings.AppRunTimesCount == 1;
            if (IsInstallingApp)
            {
                AppSettings.PreferredLanguage = "en";
                // On a first run every secure storage entry is removed.
                SecureStorage.RemoveAll();
            }

            DeviceOsAndVer = ( DeviceInfo.Platform == DevicePlatform.UWP ) ? "Windows" : DeviceInfo.Platform.ToString() ;
            DeviceOsAndVer = DeviceOsAndVer + " " + DeviceInfo.VersionString;
            // The larger raw dimension is written first, so portrait and landscape read the same.
            // For example, 1080 wide by 2340 high gives "(2340 x 1080 px)".
            DisplayRes = (ScreenWidthInRawPixels > ScreenHeightInRawPixels) ? $"({ScreenWidthInRawPixels} x {ScreenHeightInRawPixels} px)" : $"({ScreenHeightInRawPixels} x {ScreenWidthInRawPixels} px)";
            DeviceModel = DeviceInfo.Model + " (" + DeviceInfo.Manufacturer + ")";

            LocalizationIndex = new Dictionary<string, int>
            {
                ["om"] = 0,
                ["am"] = 1,
                ["en"] = 2
            };

            // On a first run these countdowns stay at -1.
            if (AppSettings.AppRunTimesCount > 1)
            {
                //Time in seconds to startup -- To start at different intervals not all at once
                CountDownToUpdateCheck = 15;
                CountDownToMessageCheck = 35;
                CountDownToVersionCheck = 60;
                CountDownToSystemCheck = 180; //Check time to load new profile or not at startup
            }

            // Profile setup counts as complete on every run except the first.
            AppSettings.IsProfileSetupCompleted = !IsInstallingApp;

            UserInterfaceLanguage = AppSettings.PreferredLanguage;
            string devId = DependencyService.Get<IAppAndDeviceInfo>()?.GetDeviceId();
            // True only when the device id equals one of two fixed values. A missing service or a
            // null id compares false.
            AppSettings.IsDevelopmentDevice = devId == "88fbf0ec0f58220e" || devId == "03003E47030042790300CEB90100704402003060090030F5";
            
            // The size is computed only when no value above 0.1 has already been set.
            if (DisplaySize <= 0.1) DisplaySize = GetDisplaySize();

            
        }

        /// <summary>
        /// Takes the diagonal in logical units as sqrt(w² + h²), multiplies it by ScaleFactor to
        /// get pixels, and divides by the smaller of the two DPI values. For example, 360 x 780 at
        /// scale 3 gives about 859.07 × 3 ≈ 2577.2 px, and at 400 dpi that is 6.44, which rounds to
        /// 6.4. A zero DPI yields an infinite or NaN result.
        /// </summary>
        private static double GetDisplaySize()
        {
            double w = (double)ScreenWidth;
            double h = (double)ScreenHeight;
            double pixels = Math.Sqrt(w * w + h * h) * ScaleFactor;
            double deviceScreenInch = pixels / RawDpiX;

            if (RawDpiY <= RawDpiX) deviceScreenInch = pixels / RawDpiY;

            deviceScreenInch = Math.Round(deviceScreenInch, 1);
            // A rounded value from 17.0 to 17.3 becomes 17.3, and one from 6.9 to 7 becomes 7.
            if(deviceScreenInch >= 17 && deviceScreenInch <= 17.3 )
            {
                deviceScreenInch = 17.3;
            }
            else if ( deviceScreenInch >= 6.9 && deviceScreenInch <= 7 )
            {
                deviceScreenInch = 7;
            }
            return deviceScreenInch;
        }

        /// <summary>
        /// Clears IsAdminMenuCreated before the new shell is built, and applies the language first
        /// so the shell is created under the chosen culture. The IsStartUp parameter hides the
        /// instance property of the same name, so it is the parameter that is passed on.
        /// </summary>
        public void RestartHomeNavigation(bool IsToSetUi = false, bool IsStartUp = false)
        {
            IsAdminMenuCreated = false;

            if (IsToSetUi)
            {
                SetUiLanguage(IsStartUp, "");
            }

            MainPage = new AppShell();
        }
        /// <summary>
        /// At start-up the preferred language always wins and uiLang is ignored. Otherwise a
        /// non-empty uiLang replaces the current language, and an empty one keeps it. The chosen
        /// code then builds a CultureInfo, which throws if the code is null or not a known culture,
        /// and that culture is passed to the platform through ILocalize and to AppStrings.
        /// </summary>
        public void SetUiLanguage(bool isStartUp = false, string uiLang = "")
        {
            if(isStartUp)
            {
                UserInterfaceLanguage = AppSettings.PreferredLanguage;
            }
            else if (!string.IsNullOrEmpty(uiLang))
            {
                UserInterfaceLanguage = uiLang;
            }
            DateFormatCultureInfo = new CultureInfo(UserInterfaceLanguage);

            DependencyService.Get<ILocalize>().SetLocale(DateFormatCultureInfo);
            
            AppStrings.Culture = DateFormatCultureInfo;
        }
    }
}
