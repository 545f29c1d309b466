namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Ailment code record of the REST backend ("AilmentCode").
    /// </summary>
    public class AilmentCode
    {
        #region Properties
        public int Id { get; set; }
        #endregion
    }
}
