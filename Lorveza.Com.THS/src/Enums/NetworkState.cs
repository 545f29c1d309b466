/*
 * Connection states; None and Disconnected share value zero, so they compare equal.
 */
namespace Lorveza.Com.THS.Enums
{
    public enum NetworkState : int
    {
        Disconnected = 0,
        None = Disconnected,
        ConnectedWifi = 1,
        ConnectedData = 2
    }
}
