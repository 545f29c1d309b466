/*
 * Numeric request kinds; values are explicit, leaving a gap between 3 and 9.
 */
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Models
{
    public enum RequestCode
    {
        Unknown = 0,
        AppSettings = 1,
        Notifications = 2,
        Utilities = 3,
        ForgotPassword = 9,
    }
}
