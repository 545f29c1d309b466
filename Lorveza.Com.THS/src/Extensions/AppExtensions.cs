using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lorveza.Com.THS.Utilities;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Extensions
{
    public static class AppExtensions
    {
        /// <summary>
        /// First descendant of the element that is a T, searched depth first, or null.
        /// </summary>
        public static T FirstChild<T>(this Element element) where T : Element
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is T found)
                    return found;

                var descendant = child.FirstChild<T>();
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        public static string[] Splits(this string text, string separator)
        {
            return text.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Lower-case hex MD5 of the member id's decimal digits (UTF-8). Members are keyed by it
        /// and symptom reports carry it as AnonymizedId, so both sides must use this one form.
        /// </summary>
        public static string MD5Hash(this int memberId)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(memberId.ToString()));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Restoring code given to the host when an added member's account is removed: the first
        /// eight characters of the member id's MD5 hash, upper case.
        /// </summary>
        public static string MD5HashKey(int memberId)
        {
            return memberId.MD5Hash().Substring(0, 8).ToUpperInvariant();
        }

        /// <summary>
        /// Copy of the object as a T, by JSON round trip; properties T lacks are dropped.
        /// </summary>
        public static T Clone<T>(this object source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// "1.2.3.4" shown as "1.2.3".
        /// </summary>
        public static string ToVersionString(this string version)
        {
            return new Version(version).ToString(3);
        }

        /// <summary>
        /// "1.2.3.4" as the integer 10203 (major, minor and build, two digits each).
        /// </summary>
        public static int ToVersionInteger(this string version)
        {
            var v = new Version(version);
            return v.Major * 10000 + v.Minor * 100 + v.Build;
        }

        public static bool IsEmailValid(this string email)
        {
            return Utils.IsEmailValid(email);
        }

        /// <summary>
        /// True for a non-empty string of the digits 0-9 only.
        /// </summary>
        public static bool IsNumber(this string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');
        }

        public static string ToMegaByte(this long bytes, bool withUnit)
        {
            var megaBytes = (bytes / (1024.0 * 1024.0)).ToString("0.00");
            return withUnit ? megaBytes + " MB" : megaBytes;
        }
    }
}
