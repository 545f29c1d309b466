namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Message type numbers compared with Message.MessageType; a broadcast has the number of
    /// Enums.MessageType.MessageGeneralBroadcast.
    /// </summary>
    public struct EventType
    {
        public const int BroadCastMessage = 11;
    }
}
