namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// One line of the app log file (AppFile), split into its four fields for display.
    /// </summary>
    public class LocalAppLog
    {
        #region Properties
        public string LogDateTime { get; set; }
        public string LogTagName { get; set; }
        public string LogDescription { get; set; }
        public string LogSeverity { get; set; }
        #endregion
    }
}
