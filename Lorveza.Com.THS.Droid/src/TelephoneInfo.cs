using System;
using System.Collections.Generic;
using Android.Content;
using Android.Telephony;
using Lorveza.Com.THS.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Lorveza.Com.THS.Droid.TelephoneInfo))]
namespace Lorveza.Com.THS.Droid
{
    public class TelephoneInfo : ITelephoneInfo
    {
        static TelephonyManager Manager => (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);

        /// <summary>
        /// The SIM's number as the network gave it; often empty, null while the phone permission
        /// is not granted.
        /// </summary>
        public string GetNumber()
        {
            return Read(() => Manager.Line1Number);
        }

        public string GetCountryIso()
        {
            return Manager.SimCountryIso;
        }

        /// <summary>
        /// Holds every key the device page reads.
        /// </summary>
        public Dictionary<string, string> GetMoreInfo()
        {
            TelephonyManager manager = Manager;
            return new Dictionary<string, string>
            {
                ["PhoneNumber"] = GetNumber(),
                ["PhoneType"] = manager.PhoneType.ToString(),
                ["NetworkTypeData"] = Read(() => manager.DataNetworkType.ToString()),
                ["NetworkTypeVoice"] = Read(() => manager.VoiceNetworkType.ToString()),
                ["SimOperatorName"] = manager.SimOperatorName
            };
        }

        // These reads need the phone permission and throw while it is not granted; the value is
        // then unknown.
        static string Read(Func<string> read)
        {
            try
            {
                return read();
            }
            catch (Java.Lang.SecurityException)
            {
                return null;
            }
        }
    }
}
