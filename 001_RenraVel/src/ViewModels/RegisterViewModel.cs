/*
 * Drives the registration screen through three paths. Email sign-up validates the form, posts a
 * RegisterDto through AuthApiClient and routes on the server's Action string. Google sign-up opens
 * a browser, then polls a wait endpoint until it gets a final status or runs out of attempts.
 * Guest mode logs in with the stored user id only when the session has none. Both sign-up paths
 * store tokens and set OwnerId on the shared UserSession singleton, and most navigation goes
 * through Shell.Current.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.ViewModels;

public partial class RegisterViewModel : ObservableObject
{
    readonly IAppNavigator _navigator;
    readonly IAnalyticsService _analytics;
    readonly AuthApiClient _authApi;
    
    /// <summary>
    /// The source generator turns these fields into public bindable properties (Email, Password and
    /// so on), which the methods below read and clear.
    /// </summary>
    [ObservableProperty] string email;
    [ObservableProperty] string password;
    [ObservableProperty] string confirmPassword;
    [ObservableProperty] string message;
    [ObservableProperty] bool isBusy;
    [ObservableProperty] string invitationCode = string.Empty;
    /// <summary>
    /// Per-instance flag, so the sign_up_start event is sent at most once for each view model.
    /// </summary>
    bool _signUpStartTracked;

    /// <summary>
    /// Each read of these properties builds a new RelayCommand around an async lambda.
    /// </summary>
    public IRelayCommand RegisterWithEmailCommand => new RelayCommand(async () => await RegisterWithEmailAsync());
    public IRelayCommand GoogleRegisterCommand => new RelayCommand(async () => await GoogleRegisterAsync());
    public IRelayCommand GoLoginCommand       => new RelayCommand(async () => await GoLoginAsync());
    public IRelayCommand ContinueAsGuestCommand => new RelayCommand(async () => await ContinueAsGuestAsync());

    public RegisterViewModel(
        IAppNavigator navigator,
        AuthApiClient authApi,
        IAnalyticsService analytics)
    {
        _navigator = navigator;
        _authApi = authApi;
        _analytics = analytics;
    }

    private async Task GoLoginAsync() => await Shell.Current.GoToAsync("/LoginPage");

    /// <summary>
    /// A session that already has a UserId skips the guest login call and goes straight to the
    /// library root through the injected navigator.
    /// </summary>
    private async Task ContinueAsGuestAsync()
    {
        var uid = AppSettings.UserId;
        if (string.IsNullOrEmpty(UserSession.Instance.UserId))
        {
            var result = await _authApi.GuestLoginAsync(uid, CancellationToken.None);
            // Both Success and a non-null Data are required; anything else only shows an alert and
            // leaves the user on this page.
            if (result.Success && result.Data != null)
            {
                await Shell.Current.GoToAsync("///mylibrary");
            }
            else
            {
                await Shell.Current.DisplayAlertAsync("Info", "暫時無法以訪客身份使用，請稍後再試。", "OK");
            }
        }
        else
        {
            await _navigator.GoToAsync("///mylibrary");
        }
    }
    
    async Task RegisterWithEmailAsync()
    {
        // Re-entry guard: a second tap while a request is running returns here before the try, so
        // it cannot reset IsBusy.
        if (IsBusy) return;
        IsBusy = true;
        Message = string.Empty;

        try
        {
            // Checks run in order (blank fields, then '@', then the password match), and the first
            // failure sets Message and returns; finally still clears IsBusy.
            if (string.IsNullOrWhiteSpace(Email) ||
                string.IsNullOrWhiteSpace(Password) ||
                string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                Message = "請填寫所有欄位。"; return;
            }
            // Only the presence of '@' is checked, so "a@" passes.
            if (!Email.Contains("@"))
            {
                Message = "請填寫正確的Email格式。"; return;
            }
            if (Password != ConfirmPassword)
            {
                Message = "密碼與確認密碼不一致。"; return;
            }

            // A blank invitation code is sent as null rather than as whitespace.
            var registerDto = new RegisterDto
            {
                UserId = AppSettings.UserId,
                Email = Email,
                RegisterSource = "A",
                Password = Password,
                InvitationCode = string.IsNullOrWhiteSpace(InvitationCode) ? null : InvitationCode,
                DeviceInfo = DeviceHelper.GetDeviceDto()
            };
    
            var result = await _authApi.RegisterAsync(registerDto);
            // The property pattern needs both the envelope and the payload to report Success; a
            // null Data fails the match and goes to the else branch.
            if (result is { Success: true, Data.Success: true })
            {
                var auth = result.Data.auth;
                
                // Safe because validation guaranteed an '@'; "name@host" gives the display name
                // "name".
                var userName = Email.Substring(0, Email.IndexOf("@"));
                await UserSession.Instance.SetTokens(
                    accessToken: auth.AccessToken,
                    refreshToken: auth.RefreshToken,
                    displayName: userName,
                    accessExpiresAt: auth.AccessTokenExpiresAt   // ★ 用伺服器時間
                );
                
                // Form fields are cleared only after the tokens are stored, so a failed SetTokens
                // leaves the input in place.
                Email = "";
                Password = "";
                ConfirmPassword = "";
                InvitationCode = "";
    
                // Read after SetTokens completes, so it reflects the session as it stands after
                // the tokens are written.
                var uid = UserSession.Instance.UserId;
                
                // "first-register" and "already-verified" set OwnerId (only the first is tracked),
                // "change-not-allowed" only alerts and stays, and unknown or null actions fall to
                // the verify page.
                switch (result.Data?.Action)
                {   
                    case "first-register": 
                        _analytics.TrackSignUpComplete("email"); 
                        await SetOwnerId(uid); 
                        await Shell.Current.GoToAsync("/EmailVerifyPage"); 
                        break;
                    case "resend":
                    case "email-updated-pending":
                        await Shell.Current.GoToAsync("/EmailVerifyPage"); 
                        break;
                    
                    case "already-verified":
                        await Shell.Current.DisplayAlertAsync("訊息", $"此帳戶已註冊，歡迎繼續使用歡迎您來到Mellator!!", "OK");
                        await SetOwnerId(uid);
                        await Shell.Current.GoToAsync("///mylibrary");
                        break;
                
                    case "change-not-allowed":
                        await Shell.Current.DisplayAlertAsync("訊息", $"要註冊新帳號請先登出!", "OK");
                        break;
                    default:
                        await Shell.Current.GoToAsync("/EmailVerifyPage");
                        break;
                }
            }
            else
            {
                // Prefers the envelope message, then the payload message, then a generic text.
                var error = !string.IsNullOrEmpty(result.Message) ? result.Message
                    : !string.IsNullOrEmpty(result.Data.Message) ? result.Data.Message
                    : "註冊失敗，請稍後再試。";
                await Shell.Current.DisplayAlertAsync("錯誤", error, "OK");
            }
        }
        catch (Exception ex)
        {
            // Server errors may come embedded in the exception text; idx + 5 skips the five
            // characters of "Body:" to reach the JSON.
            var idx = ex.Message.IndexOf("Body:", StringComparison.Ordinal); // 兼容服務端回傳在例外中的格式
            string? body = idx >= 0 ? ex.Message[(idx + 5)..].Trim() : null;

            var friendly = "無法完成註冊，請稍後再試。";
            if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Case-insensitive parsing; the first non-blank entry of Errors replaces the
                    // default message, and a parse failure keeps the default.
                    var env = JsonSerializer.Deserialize<ErrorEnvelope>(body!, opts);
                    var action = env?.Action;
                    var firstError = env?.Errors?.FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(firstError))
                        friendly = firstError!;
                }
                catch { /* 解析不到就用預設訊息 */ }
            }
            
            await Shell.Current.DisplayAlertAsync("錯誤", friendly, "OK");

        }
        finally
        {
            // Runs on every exit, including validation returns and exceptions, so the form never
            // stays locked.
            IsBusy = false;
        }
    }
    
    /// <summary>
    /// Navigates only when the sign-up reports true.
    /// </summary>
    async Task GoogleRegisterAsync()
    {
        var ok = await SignUpWithGoogleAsync();
        if (!ok) return;

        await Shell.Current.GoToAsync("///mylibrary");
    }
    
    /// <summary>
    /// Returns true only for GoogleAuthStatus.Success; every other outcome shows an alert and
    /// returns false.
    /// </summary>
    async Task<bool> SignUpWithGoogleAsync(CancellationToken ct = default)
    {
        try
        {
            // A dedicated client against the API base address, disposed when the method exits.
            using var http = new HttpClient { BaseAddress = new Uri(AppSettings.ApiBaseUrl) };

            var resp = await http.PostAsJsonAsync(
                "/api/auth/external/google/signup/start",
                new StartSignupRequest());

            // A non-success start response throws here and lands in the catch, which shows the raw
            // exception message.
            resp.EnsureSuccessStatusCode();
            var startDto = await resp.Content.ReadFromJsonAsync<StartResponse>();
            if (startDto is null || string.IsNullOrWhiteSpace(startDto.SessionId) ||
                string.IsNullOrWhiteSpace(startDto.Url))
            {
                await Shell.Current.DisplayAlertAsync("錯誤", "回傳內容不完整。", "OK");
                return false;
            }
            
            // 這裡直接開 Google 的原始 URL
            await Browser.OpenAsync(startDto.Url, BrowserLaunchMode.SystemPreferred);

            // 90 / 2 = 45 polls, each preceded by a 2000 ms delay, so roughly 90 s plus request
            // time and any extra 1200 ms waits.
            const int timeoutSec = 90;
            for (var i = 0; i < timeoutSec / 2; i++)
            {
                await Task.Delay(2000);
                var poll = await http.GetAsync($"/api/auth/external/google/signup/wait?sessionId={startDto.SessionId}");
                // Error statuses are ignored and the loop moves straight to the next 2 s wait.
                if (!poll.IsSuccessStatusCode)
                {
                    // 5xx / 429 等直接略過，繼續輪詢
                    continue;
                }
                
                // NoContent counts as success, so it is checked after the status test; it means no
                // result yet.
                if (poll.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    await Task.Delay(1200, ct);
                    continue;
                }
                
                var res = await poll.Content.ReadFromJsonAsync<GoogleAuthResult>();
                // A null body or a Pending status adds a further wait; only these extra waits
                // observe ct.
                if (res is null || res.Status == GoogleAuthStatus.Pending)
                {
                    await Task.Delay(1200, ct);
                    continue;
                }
                
                // Taken from the session before TokenStore.SaveAsync runs.
                string uid = UserSession.Instance.UserId;
                switch (res.Status)
                {
                    case GoogleAuthStatus.Success:
                    {
                        _analytics.TrackSignUpComplete("google");
                        await TokenStore.SaveAsync(res); 
                        await SetOwnerId(uid);
                        await Shell.Current.GoToAsync("///mylibrary");
                        return true;
                    }
                    case GoogleAuthStatus.GoogleAlreadyLinked:
                        await Shell.Current.DisplayAlertAsync("Alert", "此 Google帳戶 已註冊，請改用「以 Google 登入」。", "OK");
                        await Shell.Current.GoToAsync("/LoginPage");
                        return false;
                    
                    // Leaves two SecureStorage entries, a link flag and the Google account's
                    // email, before sending the user to the login page.
                    case GoogleAuthStatus.EmailExistsNeedLink:
                        const string msg = "此 Email 已註冊，請先用 Email 登入；\n登入後可將帳號與 Google 綁定。";
                        await Shell.Current.DisplayAlertAsync("Alert", msg, "OK");
                        await SecureStorage.SetAsync("plan_google_link", "1");
                        var email = res.User.Email;
                        await SecureStorage.SetAsync("plan_google_link_email", email);
                        await Shell.Current.GoToAsync("/LoginPage");
                        return false;
                        
                    // Uses the server message when present; any status not handled here falls out
                    // of the switch and polling continues.
                    case GoogleAuthStatus.Failed:
                    {
                        await Shell.Current.DisplayAlertAsync("失敗", res.Message ?? "註冊失敗", "OK");
                        return false;
                    }
                }
            }

            // Reached only after all 45 polls finish without a final status.
            await Shell.Current.DisplayAlertAsync("逾時", "註冊逾時，請重試。", "OK");
            return false;
        }
        catch (Exception ex)
        {
            // Covers start failures, network errors, JSON errors and cancellation through ct; the
            // raw exception message is shown.
            await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            return false;
        }
    }
    
    /// <summary>
    /// Editors get a null OwnerId and everyone else gets the given id; no await runs, so the task
    /// completes synchronously.
    /// </summary>
    async Task SetOwnerId(string userId)
    {
        var isEditor = UserSession.Instance.IsEditor;
        UserSession.Instance.OwnerId = isEditor ? null : userId;
    }

    /// <summary>
    /// Safe to call on every appearance of the page, because the flag drops repeat calls.
    /// </summary>
    public void TrackSignUpStart()
    {
        if (_signUpStartTracked) return;
        _signUpStartTracked = true;
        _analytics.Track("sign_up_start");
    }
}
