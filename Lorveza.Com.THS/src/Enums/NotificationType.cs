namespace Lorveza.Com.THS.Enums
{
    /// <summary>
    /// Explicit values with gaps at 5 to 6 and 13 to 19. Add new kinds in those gaps rather than
    /// renumbering existing ones. Unknown is 0, so an unset type falls to the debug-only audience
    /// described below.
    /// </summary>
    public enum NotificationType : int
    {
        // unidenfitiable target/audience only send to sender for debug and notify tracing 
        Unknown = 0,
        // sent to everyone including the sender at the time - message is saved in their inbox
        Broadcast = 1, // updates my sqlite db
        // has instructions to sync and save the sender, until force closed - merely a diagnostic tool
        BroadcastToSyncDebug = 2,
        // has instructions to sync and save the sender, it s a hidden update of the sqlite db
        BroadcastToSyncSilent = 3,
        // sent to everyone, but the sender in the message is saved in their inbox
        BroadcastExceptSender = 4,
        // publish/subscribe pattern: sent to everyone who specified a targeted topic - is saved in their inbox
        MulticastByGroup = 7,
        // sent to everyone tagged by the requoired zip codes - zip minimum zzz, maximum aaa - searchable range
        MulticastByTag = 8,
        // sent to a small group who have paid for membership  - is saved in their inbox
        MulticastBySubscription = 9,
        // send to a single individual  - is saved in their inbox
        UnicastByMemberId = 10,
        // sent to a single individual  - is saved in their inbox
        UnicastByUserName = 11,
        // sent to a single individual  - is saved in their inbox
        UnicastByEmail = 12,

        // debug/testing purposes only
        Test = 20
    }
}
