/*
 * Named string constants for log entry categories; each value equals its field name, so nameof on
 * a field gives the same text.
 */
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Being const, these strings are compiled into callers, so changing one needs those callers
    /// rebuilt.
    /// </summary>
    public struct LogEntryName
    {
        public const string MemberPermissionSetting = "MemberPermissionSetting";
        public const string AssessmentNoteSaving = "AssessmentNoteSaving";
        public const string MessagePostingUnicast = "MessagePostingUnicast";
        public const string HealthCentersUpload = "HealthCentersUpload";
        public const string AddedMemberAccountRemoval = "AddedMemberAccountRemoval";
        public const string MissingMemberAccount = "MissingMemberAccount";
        public const string SymptomReport = "SymptomReport";
    }
}
