namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Push notification request and reply of the REST backend (sent and read with Newtonsoft).
    /// </summary>
    public class NotificationMessage
    {
    }
}
