namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Kind of note stored in AssessmentNote.AssessmentType.
    /// </summary>
    public enum NoteEntryType : int
    {
        AssessmentNote = 1,
    }
}
