/*
 * Plain record with no behaviour; SortingDateTime is a string kept beside the nullable CreatedAt,
 * as on EventLog, so any ordering by it compares text unless the caller parses it.
 */
using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Diagnostics record of the REST backend ("ThsDiagnostics").
    /// </summary>
    public class ThsDiagnostics
    {
        #region Properties
        public int Id { get; set; }
        public int MemberId { get; set; }
        public string FullName { get; set; }
        public string AppVersion { get; set; }
        public string DiagnosticsTitle { get; set; }
        public string DiagnosticsMessage { get; set; }
        public string SortingDateTime { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        #endregion
    }
}
