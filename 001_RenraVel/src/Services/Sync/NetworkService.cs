/*
 * Exposes connectivity checks for sync. IsOnline is read once, when the class is initialized.
 * IsWebOnline also requires the session's online web mode. The event forwards subscriptions to
 * platform connectivity changes.
 */
using Microsoft.Maui.Networking;
using RenraVel.Models;

namespace RenraVel.Services.Sync;

public static class NetworkService
{


    public static bool IsOnline = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;


    public static bool IsWebOnline
    {
        get
        {
            var session = UserSession.Instance;
            return IsOnline && session.WebMode == WebMode.Online;
        }
    }

    public static event EventHandler<ConnectivityChangedEventArgs> NetworkStatusChanged
    {
        add => Connectivity.Current.ConnectivityChanged += value;
        remove => Connectivity.Current.ConnectivityChanged -= value;
    }

}
