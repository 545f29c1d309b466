// Stand-ins for the phone's services that the app takes from DependencyService, registered by the
// host as the Android head's [assembly: Dependency] classes are on a phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Host
{
    /// <summary>
    /// Registers fixed-answer versions of the app's device interfaces with DependencyService: the
    /// network state is always Wi-Fi, the culture is read from and written to the current thread
    /// settings, and exit only sets a flag on the headless host. The device and telephone details
    /// come from constants and the two settable properties.
    /// </summary>
    public static class DeviceServices
    {
        /// <summary>The SIM's number, as the phone's telephony service reports it.</summary>
        public static string PhoneNumber { get; set; } = "251911234567";

        public static string DeviceId { get; set; } = "headless-0001";

        public static void Register()
        {
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<INetworkStatus, NetworkStatus>();
            DependencyService.Register<IExitApplication, ExitApplication>();
            DependencyService.Register<IAppAndDeviceInfo, AppAndDeviceInfo>();
            DependencyService.Register<ITelephoneInfo, TelephoneInfo>();
        }

        class Localize : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo(string enLang = null) => CultureInfo.CurrentUICulture;

            public void SetLocale(CultureInfo ci)
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
            }
        }

        class NetworkStatus : INetworkStatus
        {
            public NetworkState NetState => NetworkState.ConnectedWifi;
            public event EventHandler<NetworkState> NetworkStatusChanged;
            public void OnNetworkStatusChanged(object sender, EventArgs e) => NetworkStatusChanged?.Invoke(this, NetState);
        }

        class ExitApplication : IExitApplication
        {
            public void ExitApp()
            {
                HeadlessHost.Print("[exit] the app asked to close");
                HeadlessHost.ExitRequested = true;
            }
        }

        class AppAndDeviceInfo : IAppAndDeviceInfo
        {
            public string GetDeviceId() => DeviceId;
            public string GetAppHashKey() => null;
            public string GetPackageName() => "lorveza.com.ths";
            public int GetBuildVersion() => 30;
            public string GetGooglePlayServicesVerison() => null;
            public void GetPrivateKey(string alias, char[] password) { }
        }

        class TelephoneInfo : ITelephoneInfo
        {
            public string GetNumber() => PhoneNumber;
            public string GetCountryIso() => "et";
            public Dictionary<string, string> GetMoreInfo() => new Dictionary<string, string>
            {
                ["PhoneNumber"] = PhoneNumber, ["PhoneType"] = "GSM", ["NetworkTypeData"] = "LTE",
                ["NetworkTypeVoice"] = "LTE", ["SimOperatorName"] = "Stand-in"
            };
        }
    }
}
