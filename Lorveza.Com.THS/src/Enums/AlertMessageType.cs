/*
 * Kinds of alert message, with fixed integer values from zero to six.
 */
namespace Lorveza.Com.THS.Enums
{
    public enum AlertMessageType
    {
        Default = 0,
        Error = 1,
        TipOfUsage = 2,
        TipOfDay = 3,
        PostItem = 4,
        SubmitBuy = 5,
        SubmitBid = 6,
    }

}
