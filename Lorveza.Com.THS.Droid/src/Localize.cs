using System.Globalization;
using System.Threading;
using Lorveza.Com.THS.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Lorveza.Com.THS.Droid.Localize))]
namespace Lorveza.Com.THS.Droid
{
    public class Localize : ILocalize
    {
        /// <summary>
        /// The culture named by enLang when given, else the device's locale.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo(string enLang = null)
        {
            return new CultureInfo(enLang ?? Java.Util.Locale.Default.ToLanguageTag());
        }

        /// <summary>
        /// Sets the Java default locale and the UI thread's .NET cultures.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Java.Util.Locale.Default = Java.Util.Locale.ForLanguageTag(ci.Name);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
