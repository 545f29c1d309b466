/*
 * Bit flags for group membership; one value can hold several groups.
 */
using System;

namespace Lorveza.Com.THS.EnumsAndFlags
{
    [Flags]
    public enum IsMemberOf
    {
        AdamaHealthCenterGroup = 0x01,
        MojoCovideCenterGroup = 0x02,
        Organization9001Group = 0x04,
        PatientsBeingMonitored = 0x08,
    }
}
