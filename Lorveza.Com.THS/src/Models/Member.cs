/*
 * Flat record with no behaviour covering identity and group keys, personal and contact data,
 * address, body measurements, clinical and symptom state, flag words and timestamps. AddedMember
 * derives from it, so every property here also travels with locally stored profiles.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Member record of the REST backend ("Member").
    /// </summary>
    public class Member
    {
        #region Properties
        public int Id { get; set; }
        /// <summary>
        /// Kept as text, unlike the DateTimeOffset? fields below, so this class neither parses nor
        /// checks its format; DateOfBirth is likewise a string.
        /// </summary>
        public string EnrolledDateTime { get; set; }
        public int MemberId { get; set; }
        public int HostMemberId { get; set; }
        public int GroupId { get; set; }
        public int StationId { get; set; }
        public int OrganizationId { get; set; }
        public int HealthCenterId { get; set; }
        public string PreferredLanguage { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string HashedPassword { get; set; }
        public string Email { get; set; }
        public bool IsEmailVerified { get; set; }
        public string TelNumber { get; set; }
        public string DateOfBirth { get; set; }
        /// <summary>
        /// Stored as a byte here, while SymptomDataItem.Gender is a string.
        /// </summary>
        public byte Gender { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public string Occupation { get; set; }
        public string Setting { get; set; }
        public bool IsInPublicContact { get; set; }
        public string PictureUrl { get; set; }
        public string HouseNumber { get; set; }
        public string Street { get; set; }
        public string Locality { get; set; }
        public string CityOrTown { get; set; }
        public string District { get; set; }
        public string Zone { get; set; }
        public string Region { get; set; }
        public string PostCode { get; set; }
        /// <summary>
        /// Both default to 0, a real coordinate, so 0,0 cannot be told apart from an unset
        /// location.
        /// </summary>
        public double LocationLatitude { get; set; }
        public double LocationLongitude { get; set; }
        public string ContactDoctor { get; set; }
        public long ClinicalStatus { get; set; }
        public int SymptomRanking { get; set; }
        public string LastSymptomReportCode { get; set; }
        public string LastSymptomShortMessage { get; set; }
        /// <summary>
        /// Bit set tested with MemberGroups: 0x4000 is IsClinician and 0x8000 IsClinicianPlus, so
        /// 0xC000 carries both and 0x4000 only the first.
        /// </summary>
        public long PermissionFlags { get; set; }
        public long PendingUpdateFlags { get; set; }
        public bool IsMemberActive { get; set; }
        public bool IsMemberBarred { get; set; }
        public bool IsMemberDeleted { get; set; }
        public string AppVersion { get; set; }
        public string DeviceInfo { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Null means the moment was never recorded; each of these is independent of the flags and
        /// booleans above.
        /// </summary>
        public DateTimeOffset? LastSymptomReportAt { get; set; }
        public DateTimeOffset? AuthCodeSentAt { get; set; }
        public DateTimeOffset? TransferCodeGeneratedAt { get; set; }
        public DateTimeOffset? MemberBarredAt { get; set; }
        public DateTimeOffset? PasswordUpdatedAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
