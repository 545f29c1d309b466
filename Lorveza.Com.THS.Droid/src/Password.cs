using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// The device's password. The shared Lorveza.Com.THS.Security.Password holds the app's own
    /// password helpers and cannot take an Activity.
    /// </summary>
    public static class Password
    {
        /// <summary>
        /// Whether the device is secured by a PIN, pattern or password. It completes at once, so
        /// MainActivity's OnCreate goes on without returning to Android first.
        /// </summary>
        public static Task<bool> Validity(Activity activity)
        {
            var keyguardManager = (KeyguardManager)activity.GetSystemService(Context.KeyguardService);
            return Task.FromResult(keyguardManager.IsDeviceSecure);
        }
    }
}
