using Microsoft.Maui.Networking;
using RenraVel.Models;

namespace RenraVel.Services.Api;

/// <summary>
/// Puts the session saved by SessionStorage back into UserSession, so the app can go on offline
/// with the last known user.
/// </summary>
public static class SessionRestorer
{
    /// <summary>
    /// With no snapshot the session becomes anonymous with no web mode; otherwise the snapshot is
    /// used as a cached offline session, and when the device is online and the stored refresh token
    /// has not expired, a refresh runs in the background to bring the session online.
    /// </summary>
    public static async Task RestoreFromSnapshotAsync(AuthSessionManager mgr, CancellationToken ct = default)
    {
        var snap = await SessionStorage.LoadSnapshotAsync();
        if (snap == null)
        {
            UserSession.Instance.SetFromSnapshot(
                new SessionSnapshot { AccountStatus = "anonymous" },
                WebMode.None);
            return;
        }

        UserSession.Instance.SetFromSnapshot(snap, WebMode.CachedOffline);

        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet &&
            !string.IsNullOrEmpty(snap.RefreshToken) &&
            (snap.RefreshTokenExpiresAt == null || snap.RefreshTokenExpiresAt > DateTimeOffset.UtcNow))
        {
            // Not awaited: the cached session stays in use until the refresh stores new tokens.
            _ = Task.Run(async () => await mgr.TryRefreshOnlineAsync(snap.RefreshToken!, ct));
        }
    }
}
