/*
 * String keys that tag messages for push errors, one-time-password results and debug or silent
 * sync notices.
 */
namespace Lorveza.Com.THS.Constants
{
    public struct MessageCenterType
    {
        public const string PushErrorMessage = "PushMessageError";
        public const string OtpMessage = "OTPMessage";
        public const string OtpErrorMessage = "OTPMessageError";
        public const string SyncMessageDebug = "SyncMessageDebug";
        public const string SyncMessageSilent = "SyncMessageSilent";

    }
}
