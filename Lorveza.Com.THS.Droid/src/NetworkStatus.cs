using System;
using Android.Content;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Xamarin.Forms;
using AndroidNet = Android.Net;

[assembly: Dependency(typeof(Lorveza.Com.THS.Droid.NetworkStatus))]
namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// The active network as ConnectivityManager reports it. MainActivity's broadcast receiver
    /// calls OnNetworkStatusChanged, which passes the state on to NetworkStatusChanged.
    /// </summary>
    public class NetworkStatus : INetworkStatus
    {
        public NetworkState NetState
        {
            get
            {
                var connectivityManager = (AndroidNet.ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                AndroidNet.NetworkInfo activeNetwork = connectivityManager.ActiveNetworkInfo;
                if (activeNetwork == null || !activeNetwork.IsConnected)
                {
                    return NetworkState.None;
                }
                return activeNetwork.Type == AndroidNet.ConnectivityType.Wifi ? NetworkState.ConnectedWifi : NetworkState.ConnectedData;
            }
        }

        public event EventHandler<NetworkState> NetworkStatusChanged;

        public void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            NetworkStatusChanged?.Invoke(this, NetState);
        }
    }
}
