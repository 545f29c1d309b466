namespace Lorveza.Com.THS.Tips
{
    /// <summary>
    /// Names of the tips in TipMessage's table; passed by nameof.
    /// </summary>
    public enum Tip
    {
        InitialTip,
        AddTelNum,
        SortingGlossary
    }
}
