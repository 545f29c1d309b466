namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Member group bits of PermissionFlags.
    /// </summary>
    public enum MemberGroups : long
    {
        IsClinicianPlus = 0x8000,
        IsClinician = 0x4000,
    }
}
