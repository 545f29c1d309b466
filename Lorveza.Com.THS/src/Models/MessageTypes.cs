namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Message type numbers of Message.MessageType used by the clinicians dashboard; a unicast
    /// message to a patient has the number of Enums.MessageType.MessagePatientPrivate.
    /// </summary>
    public enum MessageTypes : int
    {
        UnicastMessage = 16,
    }
}
