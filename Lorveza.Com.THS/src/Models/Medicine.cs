namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Medicine record of the REST backend ("Medicine").
    /// </summary>
    public class Medicine
    {
        #region Properties
        public int Id { get; set; }
        #endregion
    }
}
