namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// Android-side state read by MainActivity at the end of start-up. It lives in the head's own
    /// namespace, so MainActivity's Settings binds here and not to Lorveza.Com.THS.Settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Null unless set; a single letter makes MainActivity send "GoToPreviousPage".
        /// </summary>
        public static string PolicyLockedState { get; set; }
    }
}
