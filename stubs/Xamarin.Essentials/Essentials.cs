// Stand-in for the device: the Xamarin.Essentials assembly that a phone's platform build would
// supply, here for the headless host and the tests. It holds only the members the app calls.
// Preferences and SecureStorage keep their values in files under the app-data folder, which the
// environment variable THS_APP_DATA picks; what the app opens, shares or picks goes through
// Device, where a caller can read it back or queue a file to pick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>What the stand-in device was asked to do, and what it answers with.</summary>
    public static class Device
    {
        public static List<string> Opened { get; } = new List<string>();
        public static Queue<string> FilesToPick { get; } = new Queue<string>();
        public static Location Position { get; set; } = new Location(8.5479387, 39.2752768, 1712) { Accuracy = 10 };
    }

    internal class FileStore
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public FileStore(string name)
        {
            path = Path.Combine(FileSystem.AppDataDirectory, name);
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public string Get(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }

        public void Set(string key, string value)
        {
            lock (values)
            {
                if (value == null) values.Remove(key); else values[key] = value;
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        public void Clear() { lock (values) { values.Clear(); File.WriteAllText(path, "{}"); } }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("THS_APP_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorveza.Com.THS");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class Preferences
    {
        private static FileStore store;
        private static string storeDir;

        private static FileStore Store
        {
            get
            {
                if (store == null || storeDir != FileSystem.AppDataDirectory)
                {
                    storeDir = FileSystem.AppDataDirectory;
                    store = new FileStore("preferences.json");
                }
                return store;
            }
        }

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse) { var v = Store.Get(key); return v == null ? defaultValue : parse(v); }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, v => v);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, v => DateTime.FromBinary(long.Parse(v, CultureInfo.InvariantCulture)));

        public static void Set(string key, string value) => Store.Set(key, value);
        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Unlike Xamarin.Essentials, which encrypts values with the platform key store, this stub
        /// writes them as plain JSON in the app-data folder and reads the file again on every call.
        /// </summary>
        private static FileStore Store => new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));
        /// <summary>
        /// A null value removes the key here, where Xamarin.Essentials throws
        /// ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value) { Store.Set(key, value); return Task.CompletedTask; }
        public static void RemoveAll() => Store.Clear();
    }

    public static class AppInfo
    {
        /// <summary>
        /// Fixed values, where Xamarin.Essentials reads them from the installed package.
        /// </summary>
        public static string VersionString => "1.0.0";
        public static string BuildString => "1";
        public static string PackageName => "Lorveza.Com.THS";
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;
        private DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always reports an Android device with these fixed strings, unlike Xamarin.Essentials,
        /// which reads the running device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "11";
        public static string Model => "Headless";
        public static string Manufacturer => "Stand-in";
    }

    public static class VersionTracking
    {
        private static List<string> versions = new List<string>(), builds = new List<string>();

        public static void Track()
        {
            versions = (Preferences.Get("VersionTracking.Versions", null) ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            builds = (Preferences.Get("VersionTracking.Builds", null) ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            IsFirstLaunchEver = versions.Count == 0;
            IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
            IsFirstLaunchForCurrentBuild = !builds.Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentVersion) versions.Add(CurrentVersion);
            if (IsFirstLaunchForCurrentBuild) builds.Add(CurrentBuild);
            Preferences.Set("VersionTracking.Versions", string.Join("|", versions));
            Preferences.Set("VersionTracking.Builds", string.Join("|", builds));
        }

        public static bool IsFirstLaunchEver { get; private set; }
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }
        public static bool IsFirstLaunchForCurrentBuild { get; private set; }
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
        public static string PreviousVersion => versions.Count > 1 ? versions[versions.Count - 2] : null;
        public static string PreviousBuild => builds.Count > 1 ? builds[builds.Count - 2] : null;
        public static string FirstInstalledVersion => versions.FirstOrDefault();
        public static string FirstInstalledBuild => builds.FirstOrDefault();
        public static IEnumerable<string> VersionHistory => versions;
        public static IEnumerable<string> BuildHistory => builds;
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always online over WiFi, and ConnectivityChanged drops every handler so it never fires;
        /// Xamarin.Essentials reports and raises real network changes.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    public enum DistanceUnits { Kilometers, Miles }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude) => Altitude = altitude;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }

        public static double CalculateDistance(double latitudeStart, double longitudeStart, Location locationEnd, DistanceUnits units)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(locationEnd.Latitude - latitudeStart) / 2), 2)
                + Math.Cos(rad(latitudeStart)) * Math.Cos(rad(locationEnd.Latitude)) * Math.Pow(Math.Sin(rad(locationEnd.Longitude - longitudeStart) / 2), 2);
            var km = 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Kilometers ? km : km / 1.609344;
        }
    }

    public static class Geolocation
    {
        /// <summary>
        /// Both overloads return Device.Position at once and ignore the request, where
        /// Xamarin.Essentials queries the location service and can return null.
        /// </summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult(Device.Position);
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Device.Position);
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            // Records a map: string in Device.Opened instead of launching a maps app as
            // Xamarin.Essentials does.
            Device.Opened.Add(FormattableString.Invariant($"map:{location.Latitude},{location.Longitude}?q={options?.Name}"));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Records the address and always answers true, where Xamarin.Essentials returns false when
        /// no app can open it.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri) { Device.Opened.Add(uri.OriginalString); return Task.FromResult(true); }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) { Device.Opened.Add(uri); return Task.CompletedTask; }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Device.Opened.Add($"share:{request.Title}|{request.Text}|{request.Uri}");
            return Task.CompletedTask;
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class PickOptions { }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(Device.FilesToPick.Count > 0 ? new FileResult(Device.FilesToPick.Dequeue()) : null);
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every permission is granted without asking, unlike Xamarin.Essentials, which checks
            /// or prompts on the device.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse : BasePermission { }
        public class Phone : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }
}
