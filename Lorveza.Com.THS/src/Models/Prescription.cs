namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Prescription record of the REST backend ("Prescription").
    /// </summary>
    public class Prescription
    {
        #region Properties
        public int Id { get; set; }
        #endregion
    }
}
