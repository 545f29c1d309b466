/*
 * Bit flags for a message; only the lowest bit has a named meaning, marking a test message.
 */
using System;

namespace Lorveza.Com.THS.Enums
{
    [Flags]
    public enum MessageFlags : int
    {
        None = 0,
        IsTestMessage = 1 << 0,
        /// <summary>
        /// Bits one through nine are reserved.
        /// </summary>
        Reserved1 = 1 << 1,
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
