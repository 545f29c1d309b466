using SQLite;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// A key/value row stored on this device (local SQLite table); DateTimeValue holds ticks.
    /// </summary>
    public class LocalDbSetting
    {
        #region Properties
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Key { get; set; }
        public string StringValue { get; set; }
        public long DateTimeValue { get; set; }
        #endregion
    }
}
