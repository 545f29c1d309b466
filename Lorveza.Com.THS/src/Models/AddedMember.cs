using SQLite;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// A member profile kept on this device (local SQLite table); DbId is the local row id.
    /// </summary>
    public class AddedMember : Member
    {
        #region Properties
        [PrimaryKey, AutoIncrement]
        public int DbId { get; set; }
        public bool IsTemporaryProfile { get; set; }
        public string HealthCenterName { get; set; }
        #endregion
    }
}
