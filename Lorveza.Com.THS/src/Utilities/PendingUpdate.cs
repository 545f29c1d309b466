using Lorveza.Com.THS.Enums;

namespace Lorveza.Com.THS.Utilities
{
    /// <summary>
    /// Bits of Member.PendingUpdateFlags as long constants, so they combine with the long field
    /// directly (flags &amp; ~PendingUpdate.Email).
    /// </summary>
    public static class PendingUpdate
    {
        public const long Email = (long)PendingUpdateFlags.IsEmailVerify;
        public const long Password = (long)PendingUpdateFlags.IsPasswordReset;
    }
}
