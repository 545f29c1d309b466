/*
 * Result codes; Success is 10 and Fail is the default zero.
 */
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Models
{
    public enum ResponseCode
    {
        Fail = 0,
        BadRequest = 1,
        BlankMessage = 2,
        NullOrEmplyList = 3,
        Success = 10,
    }
}
