/*
 * Plain audit record with no behaviour; IsFailedAction lets one entry type describe both completed
 * and failed actions, and the nullable timestamps stay null until assigned.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Audit log record of the REST backend ("SystemLog").
    /// </summary>
    public class SystemLog
    {
        #region Properties
        public int Id { get; set; }
        public int LogCreatorId { get; set; }
        public int SubjectId { get; set; }
        public int SubjectGroup { get; set; }
        public int LogActionId { get; set; }
        /// <summary>
        /// Shares its name and int type with AilmentCode on ReportedSymptom and SymptomDataItem.
        /// </summary>
        public int AilmentCode { get; set; }
        public bool IsFailedAction { get; set; }
        public string EntryName { get; set; }
        public string LogEntry { get; set; }
        public string AccessString { get; set; }
        public string Comments { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
