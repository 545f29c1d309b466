/*
 * Bit flags, stored as a long, marking pending email verification or password reset; both set
 * gives 3.
 */
using System;

namespace Lorveza.Com.THS.Enums
{
    [Flags]
    public enum PendingUpdateFlags : long
    {
        None = 0,
        IsEmailVerify = 1 << 0,
        IsPasswordReset = 1 << 1,
        Reserved2 = 1 << 2,
        Reserved3 = 1 << 3,
        Reserved4 = 1 << 4,
        Reserved5 = 1 << 5,
        Reserved6 = 1 << 6,
        Reserved7 = 1 << 7,
        Reserved8 = 1 << 8,
        Reserved9 = 1 << 9
    }
}
