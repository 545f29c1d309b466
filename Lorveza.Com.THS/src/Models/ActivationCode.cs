namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Activation code record of the REST backend ("ActivationCode").
    /// </summary>
    public class ActivationCode
    {
        #region Properties
        public int Id { get; set; }
        #endregion
    }
}
