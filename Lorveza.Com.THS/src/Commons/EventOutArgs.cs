using System;

namespace Lorveza.Com.THS.Commons
{
    /// <summary>
    /// Message argument that names where the message came from.
    /// </summary>
    public class EventOutArgs : EventArgs
    {
        public string From { get; set; }
    }
}
