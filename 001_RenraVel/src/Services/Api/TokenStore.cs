/*
 * Stores the app tokens returned by sign-in in SecureStorage under plain keys, and mirrors them
 * into memory and UserSession. One SaveAsync overload takes an AuthResponse and also updates the
 * given API client. The other takes a Google sign-in result and also saves Google tokens and user
 * details. Both end with UserSession.Instance.SetTokens, and ClearAsync undoes part of this.
 */
using Zalrator.Contracts.Shared;
using RenraVel.Helpers;
using RenraVel.Models;

namespace RenraVel.Services.Api;

public static class TokenStore
{
    private static string? _accessToken;

    /// <summary>
    /// A null response returns before any storage write. apiClient.AccessToken is set only after
    /// every save has been awaited.
    /// </summary>
    public static async Task SaveAsync(AuthResponse auth, IBaseApiClient apiClient)
    {
        if (auth == null) return;

        // Save app tokens
        await StorageHelper.SaveAsync("app_access_token", auth.AccessToken);
        await StorageHelper.SaveAsync("app_refresh_token", auth.RefreshToken);
        // This overload saves the refresh expiry under refreshtoken_expires_at. The Google
        // overload uses refresh_token_expires_at instead.
        await StorageHelper.SaveAsync("refreshtoken_expires_at", auth.RefreshTokenExpiresAt.ToUnixTimeSeconds().ToString());
        await StorageHelper.SaveAsync("display_name", auth.DisplayName);

        // Save token to local in memory state
        _accessToken = auth.AccessToken;
        apiClient.AccessToken = auth.AccessToken;

        // Update UserSession with tokens
        await UserSession.Instance.SetTokens(
            accessToken: auth.AccessToken,
            refreshToken: auth.RefreshToken,
            displayName: auth.DisplayName,
            accessExpiresAt: auth.AccessTokenExpiresAt);
    }

    public static async Task SaveAsync(GoogleAuthResult auth, bool storeGoogleRefresh = false)
    {
        if (auth == null || auth.Status != GoogleAuthStatus.Success) return;

        // Resolve app tokens, access expiry defaults to 7 days
        var appAccess = auth.AppAccessToken ?? string.Empty;
        // A missing access expiry becomes now plus seven days, so both the stored value and the
        // value passed to UserSession are always set.
        var appAccessExp = auth.AppAccessTokenExpiresAt ?? DateTimeOffset.UtcNow.AddDays(7);
        var appRefresh = auth.AppRefreshToken ?? string.Empty;
        var appRefreshExp = auth.AppRefreshTokenExpiresAt;

        // Save app tokens
        await StorageHelper.SaveAsync("app_access_token", appAccess);
        await StorageHelper.SaveAsync("app_access_expires_at", appAccessExp.ToUnixTimeSeconds().ToString());
        await StorageHelper.SaveAsync("app_refresh_token", appRefresh);

        // Without a refresh expiry, both expiry keys are removed so that a value from an earlier
        // sign-in does not remain.
        if (appRefreshExp.HasValue)
        {
            await StorageHelper.SaveAsync("app_refresh_expires_at", appRefreshExp.Value.ToUnixTimeSeconds().ToString());
            await StorageHelper.SaveAsync("refresh_token_expires_at", appRefreshExp.Value.ToUnixTimeSeconds().ToString());
        }
        else
        {
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("app_refresh_expires_at");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("refresh_token_expires_at");
        }

        // Save Google access token (and the refresh token only when requested)
        if (!string.IsNullOrEmpty(auth.GoogleAccessToken))
        {
            await StorageHelper.SaveAsync("google_access_token", auth.GoogleAccessToken);
            if (auth.GoogleAccessExpiresAt.HasValue)
                await StorageHelper.SaveAsync("google_access_expires_at", auth.GoogleAccessExpiresAt.Value.ToUnixTimeSeconds().ToString());
        }
        else
        {
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("google_access_token");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("google_access_expires_at");
        }

        // The Google refresh entries are written only when the caller opts in, and they are never
        // removed here.
        if (storeGoogleRefresh && !string.IsNullOrEmpty(auth.GoogleRefreshToken))
        {
            await StorageHelper.SaveAsync("google_refresh_token", auth.GoogleRefreshToken);
            if (auth.GoogleRefreshExpiresAt.HasValue)
                await StorageHelper.SaveAsync("google_refresh_expires_at", auth.GoogleRefreshExpiresAt.Value.ToUnixTimeSeconds().ToString());
        }

        // Save user info
        if (!string.IsNullOrEmpty(auth.UserId))
        {
            await StorageHelper.SaveAsync("user_id", auth.UserId);
        }
        if (auth.User != null)
        {
            await StorageHelper.SaveAsync("email", auth.User.Email ?? "");
            // The display name falls back to the email and then to the literal user. UserSession
            // receives only DisplayName, or an empty string.
            await StorageHelper.SaveAsync("display_name", auth.User.DisplayName ?? auth.User.Email ?? "user");
            await StorageHelper.SaveAsync("is_google_linked", "true");
        }

        // Update UserSession with tokens
        await UserSession.Instance.SetTokens(
            accessToken: appAccess,
            refreshToken: appRefresh,
            displayName: auth.User?.DisplayName ?? "",
            accessExpiresAt: appAccessExp);
    }

    /// <summary>
    /// Removes only the three keys written by the AuthResponse overload. The other keys stay in
    /// SecureStorage.
    /// </summary>
    public static async Task ClearAsync()
    {
        Microsoft.Maui.Storage.SecureStorage.Default.Remove("app_access_token");
        Microsoft.Maui.Storage.SecureStorage.Default.Remove("app_refresh_token");
        Microsoft.Maui.Storage.SecureStorage.Default.Remove("refreshtoken_expires_at");

        _accessToken = null;
        await UserSession.Instance.ClearAsync();
    }
}
