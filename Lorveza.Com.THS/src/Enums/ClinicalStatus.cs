/*
 * Bit flags, stored as a long, marking clinical monitoring states; they combine with bitwise OR.
 */
using System;

namespace Lorveza.Com.THS.Enums
{
    [Flags]
    public enum ClinicalStatus :long
    {
        None = 0,
        Patient_Public_COVID19_Monitor = 1 << 0,
        Patient_Internal_COVID19_Monitor = 1 << 1,
        Reserved2 = 1 << 2,
        Reserved3 = 1 << 3
    }
}
