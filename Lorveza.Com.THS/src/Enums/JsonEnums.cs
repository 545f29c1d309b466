/*
 * Defines a 64-bit permission bit set, where each bit is one role or capability and values combine
 * with bitwise OR, plus an ordered scale for symptom severity.
 */
using Lorveza.Com.THS.EnumsAndFlags;
using System;
using Xamarin.Forms;
using Newtonsoft.Json;


namespace Lorveza.Com.THS.Enums
{
    [Flags]
    public enum PermissionFlag : long
    {  // All status enumeration
        None = 0x00,
        Reserved0 = 0x01,
        Reserved1 = 0x02,
        Reserved2 = 0x04,
        Reserved3 = 0x08,
        Reserved4 = 0x10,
        Reserved5 = 0x20,
        Reserved6 = 0x40,
        Reserved7 = 0x80,
        Reserved8 = 0x100,
        Reserved9 = 0x200,
        IsOrganizationEntity = 0x0400,
        CanRequestClinicalAccess = 0x0800,
        IsMedicalStudent = 0x1000,
        IsNurseAndRelated = 0x2000,
        /// <summary>
        /// Aliases share a bit with their targets, so IsStudent equals IsMedicalStudent.
        /// </summary>
        IsStudent = IsMedicalStudent,
        IsNurse = IsNurseAndRelated,
        IsClinician = 0x4000,
        IsClinicianPlus = 0x8000,
        IsClinicalAdmin = 0x20000000,
        IsSystemAdmin = 0x40000000,
        /// <summary>
        /// As a long, this value sets every bit from 31 through 63, not a single bit.
        /// </summary>
        IsSuperUser = -0x80000000L,
    }

    public enum SymptomRank
    {
        None = 0,
        Asymptomatic,
        Mild,
        Moderate,
        Severe,
        Critical,
        NeedHelp = 9,
    }

}
