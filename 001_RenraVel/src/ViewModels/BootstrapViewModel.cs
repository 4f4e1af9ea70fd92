using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Models;
using RenraVel.Infrastructure;
using RenraVel.Helpers;
using RenraVel.Services.Api;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Zalrator.Contracts.Shared;
#if WINDOWS
using Windows.ApplicationModel;
#endif

using Microsoft.Maui;
using RenraVel.Services.Sync;
using Zalrator.Domain.Interfaces;
using System.Diagnostics;

namespace RenraVel.ViewModels;

public class BootstrapViewModel : ObservableObject
{
    private readonly IServiceProvider _sp;
    private readonly IAppNavigator _navigator;
    private readonly AuthApiClient _authApi;
    private readonly AuthSessionManager _authSessionManager;
    private readonly ISyncService _syncService;
    private readonly IUserLanguageRepository _userLanguageRepo;
    Stopwatch _sw = Stopwatch.StartNew();
    bool     _navigated;

    public BootstrapViewModel(
        IServiceProvider sp,
        IAppNavigator navigator,
        AuthApiClient authApi,
        AuthSessionManager authSessionManager,
        ISyncService syncService, IUserLanguageRepository userLanguageRepo)
    {
        _sp = sp;
        _navigator = navigator;
        _authApi = authApi;
        _authSessionManager = authSessionManager;
        _syncService = syncService;
        _userLanguageRepo = userLanguageRepo;
    }

    /// <summary>
    /// 啟動初始化：Refresh → 依 AccountStatus 分流。
    /// </summary>
    public async Task<string> InitializeAsync(CancellationToken ct = default)
    {
        // The in-memory refresh token is tried first; the stored one is read only when the session
        // has none.
        var refreshToken = UserSession.Instance.RefreshToken;
        if (string.IsNullOrEmpty(refreshToken))
        {
            refreshToken = await SecureStorage.Default.GetAsync("app_refresh_token");
        }

        var status = AccountStatus.Anonymous;
        if (!string.IsNullOrEmpty(refreshToken))
        {
            status = await _authSessionManager.TryRefreshOnlineAsync(refreshToken, ct);
            // On a failed refresh (Unauthorized, which AuthSessionManager also returns for a
            // network error) the whole online branch is skipped and the flow drops straight to
            // guest login below.
            if (status != AccountStatus.Unauthorized)
            {
                // 若要離線可用，補一次快照讓 _snapshot 有值（避免 null）
                if (status == AccountStatus.Anonymous)
                    await RestoreSessionAsync(_authSessionManager);
                else
                    UserSession.Instance.WebMode = WebMode.Online;

                var localUserId = UserSession.Instance.UserId;
                // The status returned by the refresh is replaced by the one held in UserSession,
                // so routing follows the session state; Enum.Parse throws if that string is not a
                // known status name.
                status = Enum.Parse<AccountStatus>(UserSession.Instance.AccountStatus, true);

                try
                {
                    // Each routed case calls SetOwnerId first, which also waits out the remaining
                    // splash time before the route is returned.
                    switch (status)
                    {
                        case AccountStatus.Pending:           // 已註冊但 email 未驗證
                            await SetOwnerId(localUserId);
                            return "/EmailVerifyPage";
                        case AccountStatus.Verified:          // Email 已驗證
                            await SetOwnerId(localUserId);
                            var lng = await CheckLanguages(localUserId);
                            _route = lng;

                            // 使用NetworkService判斷是否已連線線
                            if (NetworkService.IsWebOnline)
                            {
                               await _syncService.SyncAllAsync();
                            }

                            // An empty result from CheckLanguages means every language is set, so
                            // the user lands in the library.
                            if (_route == "")
                            {
                               _route = "///mylibrary";
                            }
                            return _route;

                        case AccountStatus.GuestRegistered:
                            await SetOwnerId(localUserId);
                            return "/RegisterPage";
                        case AccountStatus.Anonymous:         // 沒 token → 訪客
                            break;
                    }
                }
                catch (HttpRequestException ex)// 網路問題，User無網。
                {
                    LogHelper.Error($"BootstrapVM RefreshAsync: {ex.Message}");
                    return "";
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"BootstrapVM RefreshAsync: {ex.Message}"
                    + $"====================================================================");
                    // An empty route is returned on any failure, including HttpRequestException.
                    return "";
                }
            }
        }

        // 先試著登入成訪客
        var guestId = AppSettings.UserId;
        // A stored guest id means this device signed up before, so a guest login decides between
        // registration (no e-mail yet) and login (e-mail on file).
        ServiceResult<AuthResponse> autoReg;
        try
        {
            if (!string.IsNullOrEmpty(guestId))
            {
                var guestLogin = await _authApi.GuestLoginAsync(guestId, ct);
                if (guestLogin.Success && guestLogin.Data != null)
                {
                    if (guestLogin.Data.Email == null)
                        return $"/RegisterPage";

                    return $"/LoginPage";
                }
            }

            // 訪客搜尋不到(首次使用)，走自動註冊
            autoReg = await _authApi.AutoRegisterAsync("A", ct);
        }
        catch (HttpRequestException ex)
        {
            // The server can't be reached: answered like a refused auto-registration below.
            LogHelper.Error($"BootstrapVM guest login: {ex.Message}");
            autoReg = ServiceResult<AuthResponse>.Fail(ex.Message);
        }
        // Auto-registration is reached when there is no stored guest id or the guest login fails;
        // its id is saved so the next start takes the guest-login path.
        if (autoReg.Success)
        {
            var userId = autoReg.Data!.UserId;
            AppSettings.UserId = userId;

            UserSession.Instance.UserId = userId;
            await SetOwnerId(userId);

            return $"/RegisterPage";
        }
        else
        {
            await Shell.Current.DisplayAlertAsync("Info", "暫時無法以訪客身份使用，請稍後再試。", "OK");
            // An empty route again signals that no page could be chosen.
            return "";
        }
    }

    /// <summary>背景 Session 還原</summary>
    public async Task RestoreSessionAsync(AuthSessionManager mgr, CancellationToken ct = default)
    {
        var snap = await SessionStorage.LoadSnapshotAsync();
        if (snap == null)
        {
            // With no snapshot the session is still filled, as anonymous with no web mode, so
            // later reads find a value.
            UserSession.Instance.SetFromSnapshot(
                new SessionSnapshot { AccountStatus = "anonymous" },
                WebMode.None);
            return;
        }

        UserSession.Instance.SetFromSnapshot(snap, WebMode.CachedOffline);

        // The background refresh needs internet access, a refresh token, and either no expiry or
        // one still in the future.
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet &&
            !string.IsNullOrEmpty(snap.RefreshToken) &&
            (snap.RefreshTokenExpiresAt == null || snap.RefreshTokenExpiresAt > DateTimeOffset.UtcNow))
        {
            // Fire-and-forget: the result is not awaited, so the cached offline session stays in
            // use until the refresh completes.
            _ = Task.Run(async () => await mgr.TryRefreshOnlineAsync(snap.RefreshToken!, ct));
        }
    }

    async Task SetOwnerId(string userId)
    {
        // UserSession.OwnerId非null，資料區分該ownerId，否則不區分ownerId
        var isEditor = UserSession.Instance.IsEditor;
        // Editors get a null OwnerId, so their data is not split by owner.
        UserSession.Instance.OwnerId = isEditor? null:userId;

        await StartSplashAsync();
    }

    public string SplashUrl => $"https://splash.example/splash/splash.html";

    // 如下載幾乎在一瞬間完成，要再延遲一段時間，讓閃屏顯示足夠時間。
    public async Task StartSplashAsync(CancellationToken ct = default)
    {
        // Measured from when the view model was built; e.g. 1200 ms elapsed leaves 1800 ms of the
        // 3000 ms splash.
        _sw.Stop();
        int elapsed = (int)_sw.ElapsedMilliseconds;
        int remain = SplashDurationMs - elapsed;
        if (remain <= 0 || _navigated)
        {
            return;
        }
        try
        {
            await Task.Delay(remain, ct);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // Checked again after the delay because another call may have finished while this one
        // waited.
        if (_navigated)
        {
            return;
        }
        _navigated = true;
    }

    int SplashDurationMs = 3000;
    string _route = "";

    /// <summary>
    /// Returns the first setup page still needed, in order: app language, target languages, native
    /// languages; an empty string when none is needed.
    /// </summary>
    async Task<string> CheckLanguages(string userId)
    {
        // ① 檢查主程式的語言是否ocal不存在的話再登錄本語言(紀錄該次本機語言)
        if (string.IsNullOrWhiteSpace(AppSettings.AppLanguage))
        {
            return $"/AppLanguageListPage";
        }

        // ② Server無學習語言，跳至學習語言畫面
        var serversTargets = await _userLanguageRepo.GetMyTargetsAsync(userId, true);
        if (serversTargets.Count == 0)
        {
            return $"/TargetLanguageListPage";
        }

        // ③ Server無母語，跳至母語畫面
        var serverNatives = await _userLanguageRepo.GetMyNativesAsync(userId, true);
        if (serverNatives.Count == 0)
        {
            return $"/NativeLanguageListPage";
        }

        return "";
    }


    async Task CheckLog()
    {
        var localFilePath = Path.Combine(FileSystem.AppDataDirectory, "log.txt");

        if (File.Exists(localFilePath))
        {
            var fileSize = new FileInfo(localFilePath).Length;
        }
    }
}
