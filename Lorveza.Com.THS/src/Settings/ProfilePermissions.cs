using System;
using Lorveza.Com.THS.Enums;

namespace Lorveza.Com.THS.Settings
{
    /// <summary>
    /// Clinician bits of Member.PermissionFlags, the same bits as PermissionFlag.
    /// </summary>
    [Flags]
    public enum ProfilePermissions : long
    {
        IsClinician = (long)PermissionFlag.IsClinician,
        IsClinicianPlus = (long)PermissionFlag.IsClinicianPlus
    }
}
