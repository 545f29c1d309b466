using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Event record of the REST backend ("EventLog").
    /// </summary>
    public class EventLog
    {
        #region Properties
        public int Id { get; set; }
        public string EventId { get; set; }
        public int EventType { get; set; }
        public string SortingDateTime { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        #endregion
    }
}
