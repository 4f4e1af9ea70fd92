/*
 * Drives the sign-in screen: email/password login through AuthApiClient, a guest entry, and Google
 * login, signup and linking. Each Google flow asks the server to start a session, opens the system
 * browser, then polls a wait endpoint until a final result arrives. Email login and Google login
 * both run SetOwnerId on the UserSession singleton and SyncAllAsync before navigating to the
 * library route. Two SecureStorage entries connect the flows: a Google login that finds the email
 * already registered stores a link request, and TryAutoLinkAsync offers the link after the next
 * email login with that address.
 */
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace RenraVel.ViewModels;


public partial class LoginViewModel : ObservableObject
{
    private readonly IAppNavigator _navigator;
    private readonly IAnalyticsService _analytics;
    private readonly AuthApiClient _authApi;
    private readonly RenraVel.Services.Sync.ISyncService _syncService;

    [ObservableProperty] private string email;
    [ObservableProperty] private string password;

    /// <summary>
    /// Each getter returns a new RelayCommand around the matching method; the Google, Apple and
    /// Facebook commands all go through LoginWithProvider with a provider name.
    /// </summary>
    public IRelayCommand LoginCommand => new RelayCommand(async () => await LoginAsync());
    public IRelayCommand GoForgetPasswordCommand => new RelayCommand(async () => await GoForgetPasswordAsync());
    public IRelayCommand GoRegisterCommand => new RelayCommand(async () => await GoRegisterAsync());
    public IRelayCommand ContinueAsGuestCommand => new RelayCommand(async () => await ContinueAsGuestAsync());
    public IRelayCommand GoogleLoginCommand => new RelayCommand(() => LoginWithProvider("Google"));
    public IRelayCommand AppleLoginCommand => new RelayCommand(() => LoginWithProvider("Apple"));
    public IRelayCommand FacebookLoginCommand => new RelayCommand(() => LoginWithProvider("Facebook"));

    public LoginViewModel(IAnalyticsService analytics, IAppNavigator navigator, AuthApiClient authApi, RenraVel.Services.Sync.ISyncService syncService)
    {
        _analytics = analytics;
        _navigator = navigator;
        _authApi = authApi;
        _syncService = syncService;
    }
    // Email/Password Login
    private async Task LoginAsync()
    {
        // Any exception from the alerts, the API call, session setup or sync lands in the catch
        // below, which logs it and shows a generic failure alert.
        try
        {

            // Blank or whitespace-only fields stop here before any request is sent; the only
            // format check is that the email contains '@'.
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
            {
                var iMsg = "請輸入資料。";
                await Shell.Current.DisplayAlertAsync("Alert", iMsg, "OK");
                return;
            }
            if (!Email.Contains("@"))
            {
                var iMsg = "請填寫正確的Email格式。";
                await Shell.Current.DisplayAlertAsync("Alert", iMsg, "OK");
                return;
            }
            var dto = new Zalrator.Contracts.Shared.LoginByEmailDto
            {
                Email = Email,
                Password = Password,
                DeviceInfo = Helpers.DeviceHelper.GetDeviceDto()
            };


            var result = await _authApi.LoginByEmailAsync(dto, CancellationToken.None);

            if (result.Success)
            {
                _analytics.TrackLogin("email");
                // Fields are cleared only on success, so a failed attempt leaves them for the user
                // to correct.
                Email = "";
                Password = "";
                // ★ 重要：支援訪客孤兒資料的 Claim
                await SetOwnerId(UserSession.Instance.UserId);


                // 啟動時網路可能不穩就好了再自動 Sync
                await _syncService.SyncAllAsync();

                // MainPage is replaced before TryAutoLinkAsync and navigation, so their
                // Shell.Current calls run on this new shell.
                Application.Current.MainPage = new AppShell();

                // 登入成功後，才嘗試依照本機 pending link 狀態向使用此 Email 的使用者打招呼，\n並詢問是否要綁定Google。
                await TryAutoLinkAsync();

                await _navigator.GoToAsync("///mylibrary");
                return;
            }
            else if (result.Message != null && result.Message.ToLower().Contains("email"))
            {
                // Both failure branches show result.Message unchanged, whether or not it mentions
                // email.
                var iMsg = result.Message;
                await Shell.Current.DisplayAlertAsync("Alert", iMsg, "OK");
                return;
            }
            else
            {
                var iMsg = result.Message;
                await Shell.Current.DisplayAlertAsync("Alert", iMsg, "OK");
                return;
            }
        }
        catch (Exception ex)
        {
            Helpers.LogHelper.Error("LoginAsync:" + ex.Message);
            await Shell.Current.DisplayAlertAsync("Alert", "無法登入", "OK");
            return;
        }
    }


    /// <summary>
    /// Offers Google linking only when the stored flag is "1", a stored email exists, and it equals
    /// the session email ignoring case. A "No" answer returns before the cleanup, so the offer
    /// comes back on the next matching login. After "Yes", the flag is reset to "0" and the email
    /// removed whether the link flow succeeded, returned false or threw.
    /// </summary>
    private async Task TryAutoLinkAsync()
    {
        // 這裡以 SecureStorage 判斷「這個 email 是否曾經選過要綁定」
        var willLink = await SecureStorage.GetAsync("plan_google_link");
        var expectedEmail = await SecureStorage.GetAsync("plan_google_link_email");

        var email = UserSession.Instance.Email;

        if (willLink != "1")
            return;

        if (string.IsNullOrWhiteSpace(expectedEmail))
            return;

        if (!string.Equals(expectedEmail, email, StringComparison.OrdinalIgnoreCase))
            return;


        var ans = await Shell.Current.DisplayAlertAsync(
            "Info",
            $"Login成功，是否依先前設定, 將其與 Google 帳號綁定？",
            "Yes",
            "No"
        );
        if (!ans) return;

        try
        {
            // Exceptions here, such as a failed start request from EnsureSuccessStatusCode, are
            // only logged.
            await StartGoogleLinkFlowAsync();
        }
        catch (Exception ex)
        {
            Helpers.LogHelper.Error("TryAutoLinkAsync:" + ex.Message);
        }
        await SecureStorage.SetAsync("plan_google_link", "0");
        SecureStorage.Remove("plan_google_link_email");
    }



    private async Task GoForgetPasswordAsync()
    {
        await Shell.Current.GoToAsync(nameof(ForgetPasswordPage));
    }

    // 去註冊
    private async Task GoRegisterAsync()
    {
        await Shell.Current.GoToAsync($"/{nameof(RegisterPage)}");
    }

    // 訪客入口
    private async Task ContinueAsGuestAsync()
    {
        // The stored AppSettings.UserId is sent as the device id for guest login.
        var deviceId = Helpers.AppSettings.UserId;

        // A session that already has a UserId skips the guest request and goes straight to the
        // library.
        if (string.IsNullOrEmpty(UserSession.Instance.UserId))
        {
            var r = await _authApi.GuestLoginAsync(deviceId, CancellationToken.None);

            // Both Success and a non-null Data are required to proceed.
            if (r.Success && r.Data != null)
            {
                // 路由由 Shell 決定
                await Shell.Current.GoToAsync("///mylibrary");
            }
            else
            {
                await Shell.Current.DisplayAlertAsync("Info", "暫時無法以訪客身份使用，請稍後再試。", "OK");
            }
        }
        else
        {
            await Shell.Current.GoToAsync("///mylibrary");
        }


    }
    private async Task LoginWithProvider(string provider)
    {
        if (provider == "Google")
        {
            // 如果已經登入同一個 Google 帳號 →這個呼叫就會 直接回應 AlreadyLinked ，你就可以用來做「DB 自動偵測是否需要綁定」的依據。
            // 如果 Email 已經註冊過（用 email/password）→ 伺服器回 EmailAlreadyRegistered，你可以引導用戶「用原本帳號登入後再綁定」。
            await SignInWithGoogleAsync();
        }
    }



    /// <summary>==========================================================
    /// Owner claim（訪客→註冊/登入後遷移）, 並算出「這次以後所有新資料該有的 OwnerId」
    /// 設定 修改與記錄的 OwnerId, 偏好屬於裝置，不綁 OwnerId，它們存在 UserPrefs
    /// ==========================================================
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    private async Task SetOwnerId(string userId)
    {
        // Editors get a null OwnerId; anyone else gets the given user id.
        var isEditor = UserSession.Instance.IsEditor;
        UserSession.Instance.OwnerId = isEditor ? null : userId;
    }

    /// <summary>
    /// 開始使用Google 登入
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<bool> SignInWithGoogleAsync(CancellationToken ct = default)
    {
        // Returns true only on a Success result. A per-call HttpClient uses the configured API
        // base address. The start POST, sent with an empty body, yields Url and SessionId; the
        // browser opens Url and the loop polls the wait endpoint. Exceptions outside the polling
        // rounds reach the outer catch, which shows the message and stack trace.
        try
        {
            // WebAuthenticator的SDk並不支援Mobile。
            // 繼續使用原來舊有的WEB方式
            using var http = new HttpClient { BaseAddress = new Uri(Helpers.AppSettings.ApiBaseUrl) };

            // 1) 建立登入 session
            var startResp = await http.PostAsJsonAsync("/api/auth/external/google/login/start", new { });
            // A failed start status shows a connection alert and ends at the final return false.
            if (startResp.IsSuccessStatusCode)
            {
                var dto = await startResp.Content.ReadFromJsonAsync<StartResponse>();
                if (dto == null)
                    return false;

                // 2) 開系統瀏覽器去做 Google 登入
                await Browser.OpenAsync(dto.Url, BrowserLaunchMode.SystemPreferred);

                // 3) 輪詢等待登入結果（伺服器會回一次性 code）
                const int maxTry = 45; // ~90 秒
                // Each round waits 2000 ms, then another 500 ms that ct can cancel, before
                // polling, so a round takes at least 2.5 s; a 204 or Pending result adds 1200 ms
                // more.
                for (var i = 0; i < maxTry; i++)
                {
                    try
                    {
                        await Task.Delay(2000);
                        // 與 DeviceFlow 的短期退避一致
                        var waitUrl = $"api/auth/external/google/login/wait?sessionId={dto.SessionId}";
                        await Task.Delay(500, ct);

                        HttpResponseMessage? rr = null;
                        // Up to 5 GET attempts. After each HttpRequestException the wait grows by
                        // 500 ms, i.e. 500, 1000, 1500, 2000, then 2500 ms. Other exceptions
                        // escape to the round's catch.
                        for (var i1 = 0; i1 < 5; i1++)
                        {
                            ct.ThrowIfCancellationRequested();
                            try
                            {
                                rr = await http.GetAsync(waitUrl, ct);
                                break;
                            }
                            catch (HttpRequestException) when (!ct.IsCancellationRequested)
                            {
                                await Task.Delay(500 * (i1 + 1), ct);
                            }
                        }

                        // rr stays null only when all 5 attempts threw; that ends the whole
                        // sign-in with a network alert instead of another round.
                        if (rr == null)
                        {
                            await Shell.Current.DisplayAlertAsync("網路異常", "無法連線到伺服器，請稍後再試。", "OK");
                            return false;
                        }
                        // The status is taken from rr, so each round hits the wait endpoint once.
                        var waitResp = rr;
                        // A non-success status starts the next round without the extra delay.
                        if (!waitResp.IsSuccessStatusCode) continue;

                        // ★ 尚未完成
                        if (waitResp.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            await Task.Delay(1200, ct);      // 短退避
                            continue;
                        }

                        var res = await waitResp.Content.ReadFromJsonAsync<GoogleAuthResult>();
                        // A body that deserializes to null is treated like Pending.
                        if (res == null || res.Status == GoogleAuthStatus.Pending)
                        {
                            await Task.Delay(1200, ct);
                            continue;
                        }
                        switch (res.Status)
                        {
                            // Only this branch returns true.
                            case GoogleAuthStatus.Success:
                                // 成功：寫 TokenStore + 更新 UI 登入狀態
                                await TokenStore.SaveAsync(res);


                                await SetOwnerId(UserSession.Instance.UserId);


                                // 啟動時網路可能不穩就好了再自動 Sync
                                await _syncService.SyncAllAsync();

                                _analytics.TrackLogin("google");
                                await _navigator.GoToAsync("///mylibrary");
                                return true;
                            case GoogleAuthStatus.EmailExistsNeedLink:
                                // 重要：Email 已存在 → 導去「密碼登入 → 綁定頁」

                                // 1) 告知用戶
                                var iMsg = "此 Email 已註冊，請先用 Email 登入；\n登入後可將帳號與 Google 綁定。";
                                await Shell.Current.DisplayAlertAsync("Alert", iMsg, "Ok");

                                // 2) 存「綁定意圖 flag」與 email
                                await SecureStorage.SetAsync("plan_google_link", "1");
                                // The Google email is stored with the flag so TryAutoLinkAsync can
                                // compare it with the email the user logs in with next; this login
                                // itself returns false.
                                var eEamil = res.User.Email;
                                await SecureStorage.SetAsync("plan_google_link_email", eEamil);
                                return false;

                            // This method returns false here whatever the signup flow's outcome.
                            case GoogleAuthStatus.NotRegistered:
                                var isConfrim = await Shell.Current.DisplayAlertAsync(
                                            "提示", $"尚未註冊，是否要以 Google 註冊?",
                                            "Yes", "No");
                                if (isConfrim)
                                {
                                    await StartGoogleSignupFlowAsync();
                                }
                                return false;


                            // Failed and any unlisted status show the server message, or a default
                            // text when it is null.
                            case GoogleAuthStatus.Failed:
                            default:
                                // 其他錯誤情況直接顯示訊息即可
                                await Shell.Current.DisplayAlertAsync("失敗", res.Message ?? "登入失敗", "OK");
                                return false;
                        }
                    }
                    catch (Exception)
                    {
                        // 忽略單次輪詢失敗，直到逾時
                    }
                }

                // Reached only after all 45 rounds end without a final result; execution then
                // falls through to return false.
                await Shell.Current.DisplayAlertAsync("逾時", "登入逾時，請重試。", "OK");
            }
            else
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法連線，請稍後再試。", "OK");
            }
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("Alert", "無法連線，請稍後再試：\n" + ex.Message + "\n" + ex.StackTrace, "OK");
        }

        return false;
    }

    /// <summary>
    /// Follows the same start, browser and polling sequence against the signup endpoints: up to 45
    /// rounds 2 s apart, one GET each, no retries and no cancellation token. A failed start status
    /// returns false without an alert, and exceptions are not caught here, so they reach the
    /// caller.
    /// </summary>
    public async Task<bool> StartGoogleSignupFlowAsync()
    {
        using var http = new HttpClient { BaseAddress = new Uri(Helpers.AppSettings.ApiBaseUrl) };
        // ① 一般註冊起始
        var resp = await http.PostAsJsonAsync("/api/auth/external/google/signup/start", new { });
        if (resp.IsSuccessStatusCode)
        {
            var dto = await resp.Content.ReadFromJsonAsync<StartResponse>();
            if (dto == null || string.IsNullOrWhiteSpace(dto.Url)) return false;

            await Browser.OpenAsync(dto.Url, BrowserLaunchMode.SystemPreferred);

            // ② 輪詢註冊結果
            const int maxTry = 45;
            for (var i = 0; i < maxTry; i++)
            {
                await Task.Delay(2000);
                // A non-success status, or a null or Pending result, just moves to the next round.
                var wr = await http.GetAsync($"/api/auth/external/google/signup/wait?sessionId={dto.SessionId}");
                if (wr.IsSuccessStatusCode)
                {
                    var res = await wr.Content.ReadFromJsonAsync<GoogleAuthResult>();
                    if (res != null && res.Status != GoogleAuthStatus.Pending)
                    {
                        if (res.Status == GoogleAuthStatus.Success)
                        {
                            await TokenStore.SaveAsync(res);

                            await SetOwnerId(UserSession.Instance.UserId);


                            await Shell.Current.GoToAsync("///mylibrary");
                            return true;
                        }
                        // Any final non-success status ends the flow with the server message, or
                        // the status name when the message is null.
                        await Shell.Current.DisplayAlertAsync("註冊失敗", res.Message ?? res.Status.ToString(), "OK");
                        return false;
                    }
                }
            }
            await Shell.Current.DisplayAlertAsync("逾時", "等候註冊結果逾時。", "OK");
            return false;
        }
        return false;
    }

    public async Task<bool> StartGoogleLinkFlowAsync()
    {
        var baseUrl = Helpers.AppSettings.ApiBaseUrl;
        using var http = new HttpClient { BaseAddress = new Uri(baseUrl) };

        // The stored access token, when present, becomes the default Bearer header, so the start
        // request and every wait request carry it.
        var access = await SecureStorage.GetAsync("app_access_token");
        if (!string.IsNullOrWhiteSpace(access))
            http.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", access);
        // 已登入者發起綁定（server 端有做 IsAuthenticated 檢查）
        var resp = await http.PostAsJsonAsync("/api/auth/external/google/link/start", new { });
        // A failed start throws HttpRequestException instead of returning false; TryAutoLinkAsync
        // catches and logs it.
        resp.EnsureSuccessStatusCode();

        var dto = await resp.Content.ReadFromJsonAsync<StartResponse>();
        if (dto == null || string.IsNullOrWhiteSpace(dto.Url)) return false;

        await Browser.OpenAsync(dto.Url, BrowserLaunchMode.SystemPreferred);

        const int maxTry = 45;
        // Polls the way the signup flow does: 45 rounds 2 s apart, one GET each, ending on the
        // first non-Pending result.
        for (var i = 0; i < maxTry; i++)
        {
            await Task.Delay(2000);
            var wr = await http.GetAsync($"/api/auth/external/google/link/wait?sessionId={dto.SessionId}");
            if (wr.IsSuccessStatusCode)
            {
                var res = await wr.Content.ReadFromJsonAsync<GoogleAuthResult>();
                if (res != null && res.Status != GoogleAuthStatus.Pending)
                {
                    if (res.Status == GoogleAuthStatus.Success)
                    {
                        await TokenStore.SaveAsync(res);

                        await SetOwnerId(UserSession.Instance.UserId);

                        // The library route is opened first, and the success alert is shown after
                        // it.
                        await Shell.Current.GoToAsync("///mylibrary");
                        await Shell.Current.DisplayAlertAsync("成功", "已綁定 Google 帳號。", "OK");
                        return true;
                    }
                    await Shell.Current.DisplayAlertAsync("綁定失敗", res.Message ?? res.Status.ToString(), "OK");
                    return false;
                }
            }
        }
        await Shell.Current.DisplayAlertAsync("逾時", "等候綁定結果逾時。", "OK");
        return false;
    }


}
