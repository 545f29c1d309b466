/*
 * Copies Message's fields for the local table, with times as long ticks instead of
 * DateTimeOffset?, local viewed, deleted and demo flags in place of IsDeleted, and no
 * command-parameter, IP address or UpdatedAt fields.
 */
using SQLite;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// A message stored on this device (local SQLite table); times are UTC ticks.
    /// </summary>
    public class LocalMessage
    {
        #region Properties
        /// <summary>
        /// sqlite-net assigns this key on insert, so it is a local row number separate from any
        /// server id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string MessageGuid { get; set; }
        public int MessageType { get; set; }
        public int MemberIdFrom { get; set; }
        public int MemberIdTo { get; set; }
        public string MessageLang { get; set; }
        public int MessageFlags { get; set; }
        public string MessageFrom { get; set; }
        public string MessageTo { get; set; }
        public string MessageSubject { get; set; }
        public string MessageFrom2 { get; set; }
        public string MessageBody { get; set; }
        public string MessageLink { get; set; }
        public int ClinicianId { get; set; }
        public int HealthCenterId { get; set; }
        public string GroupIdsString { get; set; }
        public string MessageTag { get; set; }
        /// <summary>
        /// These longs cannot be null as Message's times can, so an unassigned time reads as 0.
        /// </summary>
        public long ExpiresAt { get; set; }
        public long MessageReceivedAt { get; set; }
        public long CreatedAt { get; set; }
        public bool IsMessageViewed { get; set; }
        public bool IsMessageDeleted { get; set; }
        public bool IsDemoMessage { get; set; }
        #endregion
    }
}
