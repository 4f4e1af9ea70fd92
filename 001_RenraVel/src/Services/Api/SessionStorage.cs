/*
 * Persists a signed-in session as ten separate SecureStorage entries and rebuilds it on load.
 * SaveSnapshotAsync writes every field as a string through StorageHelper, with expiries as Unix
 * seconds and roles as a JSON array. LoadSnapshotAsync reads the same keys directly from
 * SecureStorage and turns blanks into nulls or defaults. Both methods depend on the shared key
 * constants, so renaming a key leaves earlier saved values unread.
 */
using RenraVel.Helpers;
using RenraVel.Models;
using System.Text.Json;

namespace RenraVel.Services.Api;

/// <summary>
/// Facade over SecureStorage for the full session snapshot.
/// Keys are stable, dedicated to the session snapshot so they cannot collide with
/// the legacy keys still used by TokenStore.
/// </summary>
public static class SessionStorage
{
    /// <summary>
    /// All keys share the sess_ prefix, and LoadSnapshotAsync can only find values saved under
    /// these exact strings.
    /// </summary>
    private const string KEY_USER_ID = "sess_user_id";
    private const string KEY_EMAIL = "sess_email";
    private const string KEY_NAME = "sess_display_name";
    private const string KEY_ROLES = "sess_roles_json";
    private const string KEY_STATUS = "sess_account_status";
    private const string KEY_AT = "sess_access_token";
    private const string KEY_AT_EXP = "sess_access_exp";
    private const string KEY_RT = "sess_refresh_token";
    private const string KEY_RT_EXP = "sess_refresh_exp";
    private const string KEY_UPDATED = "sess_last_updated";

    public static async Task SaveSnapshotAsync(SessionSnapshot s)
    {
        await StorageHelper.SaveAsync(KEY_USER_ID, s.UserId ?? "");
        await StorageHelper.SaveAsync(KEY_EMAIL, s.Email ?? "");
        await StorageHelper.SaveAsync(KEY_NAME, s.DisplayName ?? "");
        await StorageHelper.SaveAsync(KEY_STATUS, s.AccountStatus ?? "pending");
        // Null roles are stored as the JSON array [], which LoadSnapshotAsync turns back into an
        // empty array.
        await StorageHelper.SaveAsync(KEY_ROLES, JsonSerializer.Serialize(s.Roles ?? Array.Empty<string>()));

        await StorageHelper.SaveAsync(KEY_AT, s.AccessToken ?? "");
        // An absent expiry is stored as an empty string. On load it fails long.TryParse, stays 0
        // and becomes null again.
        await StorageHelper.SaveAsync(KEY_AT_EXP, s.AccessTokenExpiresAt?.ToUnixTimeSeconds().ToString() ?? "");
        await StorageHelper.SaveAsync(KEY_RT, s.RefreshToken ?? "");
        await StorageHelper.SaveAsync(KEY_RT_EXP, s.RefreshTokenExpiresAt?.ToUnixTimeSeconds().ToString() ?? "");
        await StorageHelper.SaveAsync(KEY_UPDATED, s.LastUpdatedAt.ToUnixTimeSeconds().ToString());
    }

    /// <summary>
    /// Returns null when the user id and both tokens are blank, or when any read throws. Otherwise
    /// each missing field falls back to a default rather than failing.
    /// </summary>
    public static async Task<SessionSnapshot?> LoadSnapshotAsync()
    {
        try
        {
            var userId = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_USER_ID) ?? "";
            var email = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_EMAIL) ?? "";
            var name = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_NAME) ?? "";
            var status = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_STATUS) ?? "pending";
            var rolesJson = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_ROLES) ?? "[]";
            var at = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_AT) ?? "";
            var atExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_AT_EXP) ?? "";
            var rt = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_RT) ?? "";
            var rtExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_RT_EXP) ?? "";
            var updated = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(KEY_UPDATED) ?? "";

            // Entries holding only an email or a display name, with no id and no tokens, count as
            // no session.
            if (string.IsNullOrWhiteSpace(userId) && string.IsNullOrWhiteSpace(at) && string.IsNullOrWhiteSpace(rt))
                return null;

            // The TryParse results are ignored. Unparsable text leaves 0, which the checks below
            // turn into a null expiry, or into the current time for LastUpdatedAt.
            long.TryParse(atExp, out var atExpSec);
            long.TryParse(rtExp, out var rtExpSec);
            long.TryParse(updated, out var updatedSec);

            string[] roles;
            // Malformed role JSON yields no roles instead of discarding the whole snapshot.
            try { roles = JsonSerializer.Deserialize<string[]>(rolesJson) ?? Array.Empty<string>(); }
            catch { roles = Array.Empty<string>(); }

            return new SessionSnapshot
            {
                UserId = userId,
                Email = email,
                DisplayName = name,
                AccountStatus = string.IsNullOrWhiteSpace(status) ? "pending" : status,
                Roles = roles,
                AccessToken = string.IsNullOrWhiteSpace(at) ? null : at,
                AccessTokenExpiresAt = atExpSec > 0 ? DateTimeOffset.FromUnixTimeSeconds(atExpSec) : null,
                RefreshToken = string.IsNullOrWhiteSpace(rt) ? null : rt,
                RefreshTokenExpiresAt = rtExpSec > 0 ? DateTimeOffset.FromUnixTimeSeconds(rtExpSec) : null,
                LastUpdatedAt = updatedSec > 0 ? DateTimeOffset.FromUnixTimeSeconds(updatedSec) : DateTimeOffset.UtcNow
            };
        }
        catch
        {
            // Corrupt / partial snapshot — treat as no session.
            return null;
        }
    }

    public static async Task ClearSnapshotAsync()
    {
        // RemoveAll deletes every SecureStorage entry for the app, not just the sess_ keys, so the
        // TokenStore keys are removed too.
        Microsoft.Maui.Storage.SecureStorage.Default.RemoveAll();
    }
}
