/*
 * Plain record with no behaviour; most names are shared with SymptomDataItem, while ShortMessage,
 * ClinicalSystemVersion, AssessedBy, Comments, CreatedAt and UpdatedAt have no counterpart there.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Symptom report of the REST backend ("ReportedSymptom"); AnonymizedId is the MD5 hash of the
    /// member id.
    /// </summary>
    public class ReportedSymptom
    {
        #region Properties
        public int Id { get; set; }
        public string AnonymizedId { get; set; }
        public int AilmentCode { get; set; }
        public int SymptomRanking { get; set; }
        public string ShortMessage { get; set; }
        public string SymptomCheckList { get; set; }
        /// <summary>
        /// A string, separate from the nullable CreatedAt, so this class applies no date format to
        /// it.
        /// </summary>
        public string ReportedOn { get; set; }
        public string ClinicalSystemVersion { get; set; }
        public int HealthCenterId { get; set; }
        public long PatientStatusFlags { get; set; }
        public long DiagnosisFlags { get; set; }
        public long PermissionFlags { get; set; }
        public bool IsDemo { get; set; }
        /// <summary>
        /// IsAssessed, AssessedBy, AssessedRiskFactor and AssessedAt are independent fields;
        /// nothing here keeps them consistent, so IsAssessed can be true while AssessedAt is null.
        /// </summary>
        public bool IsAssessed { get; set; }
        public int AssessedBy { get; set; }
        public int AssessedRiskFactor { get; set; }
        public string AssessmentLinkGuid { get; set; }
        public string Comments { get; set; }
        public DateTimeOffset? AssessedAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
