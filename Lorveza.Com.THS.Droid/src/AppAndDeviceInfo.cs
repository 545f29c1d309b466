using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content.PM;
using Android.OS;
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Lorveza.Com.THS.Droid.AppAndDeviceInfo))]
namespace Lorveza.Com.THS.Droid
{
    public class AppAndDeviceInfo : IAppAndDeviceInfo
    {
        /// <summary>
        /// The Android ID, one per signing key, user and device.
        /// </summary>
        public string GetDeviceId()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        /// <summary>
        /// The 11-character app hash of the SMS Retriever API: SHA-256 of the package name and the
        /// signing certificate, its first 9 bytes in Base64.
        /// </summary>
        public string GetAppHashKey()
        {
            var context = Android.App.Application.Context;
            string signature = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Signatures).Signatures[0].ToCharsString();
            using (var sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(context.PackageName + " " + signature));
                return Convert.ToBase64String(hash, 0, 9).Substring(0, 11);
            }
        }

        public string GetPackageName()
        {
            return Android.App.Application.Context.PackageName;
        }

        /// <summary>
        /// The device's Android API level.
        /// </summary>
        public int GetBuildVersion()
        {
            return (int)Build.VERSION.SdkInt;
        }

        /// <summary>
        /// The version MainActivity found at start-up, or "None".
        /// </summary>
        public string GetGooglePlayServicesVerison()
        {
            return CONSTANT.GooglePlayServicesVersion;
        }

        /// <summary>
        /// Loads the private key stored under alias in the Android key store.
        /// </summary>
        public void GetPrivateKey(string alias, char[] password)
        {
            var keyStore = Java.Security.KeyStore.GetInstance("AndroidKeyStore");
            keyStore.Load(null, null);
            keyStore.GetKey(alias, password);
        }
    }
}
