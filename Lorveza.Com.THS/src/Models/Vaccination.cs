namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Vaccination record of the REST backend ("Vaccination").
    /// </summary>
    public class Vaccination
    {
        #region Properties
        public int Id { get; set; }
        #endregion
    }
}
