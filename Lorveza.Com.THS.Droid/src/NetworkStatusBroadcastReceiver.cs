using System;
using Android.Content;

namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// MainActivity registers it for ConnectivityManager.ConnectivityAction; every broadcast raises
    /// ConnectionStatusChanged.
    /// </summary>
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
