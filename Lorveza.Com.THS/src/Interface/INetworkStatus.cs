/*
 * Contract exposing the current NetworkState, a change event carrying the new state, and a handler
 * method.
 */
using System;
using Lorveza.Com.THS.Enums;

namespace Lorveza.Com.THS.Interface
{
    public interface INetworkStatus
    {
        NetworkState NetState { get; }

        event EventHandler<NetworkState> NetworkStatusChanged;

        void OnNetworkStatusChanged(object sender, EventArgs e);
    }
}
