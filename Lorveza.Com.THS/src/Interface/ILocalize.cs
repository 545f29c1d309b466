/*
 * Contract to read the current CultureInfo and set a new one.
 */
using System.Globalization;

namespace Lorveza.Com.THS.Interface
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo(string enLang = null);
        void SetLocale(CultureInfo ci);
    }
}
