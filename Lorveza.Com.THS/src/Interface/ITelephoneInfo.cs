/*
 * Contract for phone number, country ISO code and extra string key-value details.
 */
using System.Collections.Generic;

namespace Lorveza.Com.THS.Interface
{
    public interface ITelephoneInfo
    {
        string GetNumber();
        string GetCountryIso();
        Dictionary<string, string> GetMoreInfo();
        
    }
}
