namespace Lorveza.Com.THS.Enums
{
    /// <summary>
    /// Category codes of the REST "{category}/{id}" queries; 10 selects rows by member id.
    /// </summary>
    public enum GetItemType : int
    {
        AssessmentNoteByMemberPatientId = 10
    }
}
