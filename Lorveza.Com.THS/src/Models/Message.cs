/*
 * Plain record with no behaviour; LocalMessage mirrors most of these fields for the device-side
 * table.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Message record of the REST backend ("Message"), also used for support requests.
    /// </summary>
    public class Message
    {
        #region Properties
        public int Id { get; set; }
        public string MessageGuid { get; set; }
        /// <summary>
        /// Compared with fixed numbers elsewhere, for example 11 is EventType.BroadCastMessage and
        /// 16 is MessageTypes.UnicastMessage.
        /// </summary>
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
        /// These three command fields and MessageIpAddress have no counterpart on LocalMessage, so
        /// a local copy cannot hold them.
        /// </summary>
        public int MessageCmdParamInt { get; set; }
        public string MessageCmdParamStr { get; set; }
        public string MessageCmdExtraStr { get; set; }
        public string MessageIpAddress { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Null when unset; LocalMessage stores its ExpiresAt and CreatedAt as non-nullable long
        /// ticks instead.
        /// </summary>
        public DateTimeOffset? ExpiresAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
