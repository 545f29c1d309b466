using System;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Health center record of the REST backend ("HealthCenter"); FullName holds the names per
    /// language separated by '|'.
    /// </summary>
    public class HealthCenter
    {
        #region Properties
        public int Id { get; set; }
        public int CenterId { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public int CenterCategory { get; set; }
        public int GroupId { get; set; }
        public double LocationLatitude { get; set; }
        public double LocationLongitude { get; set; }
        public string EnrolledDateTime { get; set; }
        #endregion
    }
}
