/*
 * Plain record with no behaviour; CreatedAt and UpdatedAt are nullable and stay null until
 * assigned.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Clinician's assessment note of the REST backend ("AssessmentNote").
    /// </summary>
    public class AssessmentNote
    {
        #region Properties
        public int Id { get; set; }
        public string AssessmentGuid { get; set; }
        public string SummaryText { get; set; }
        /// <summary>
        /// Holds a NoteEntryType value as a plain int, for example 1 for
        /// NoteEntryType.AssessmentNote; nothing here rejects other numbers.
        /// </summary>
        public int AssessmentType { get; set; }
        public int SubjectId { get; set; }
        public int AssessorId { get; set; }
        public string AssessedAtBy { get; set; }
        public int AssessedRiskFactor { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
