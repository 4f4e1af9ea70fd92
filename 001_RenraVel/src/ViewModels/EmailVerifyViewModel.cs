/*
 * Drives the e-mail verification page: the user confirms with a 6-character code or, when the
 * server sends a callback URL, opens that URL in the browser. The constructor starts
 * InitFromTokenAsync without awaiting it; that method reads the stored refresh token, refreshes,
 * fills UserId and Email, and moves to the library if the address is already verified. The
 * toolkit's generated change hooks and the ResendCooldown setter re-query the commands. Confirm
 * needs a user id and a 6-character code, and Resend needs an e-mail and a cooldown of zero. A
 * successful resend starts a 60-second countdown shown through ResendText.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Services.Api;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Text;
using System.Text.Json;
using System.Windows.Input;

namespace RenraVel.ViewModels;

public partial class EmailVerifyViewModel : ObservableObject
{
    // 初始化
    private readonly AuthApiClient _authApi;

    // 驗證方式一：驗證碼
    [ObservableProperty] private string? email;//建構時會設定email
    /// <summary>
    /// This is set only from a refresh response, and Confirm stays disabled while it is empty.
    /// </summary>
    [ObservableProperty] private string? userId;

    [ObservableProperty] private string code = "";
    [ObservableProperty] private string message="";
    [ObservableProperty] private bool isBusy;

    //驗證方式二：讀取信箱，copy&paste else 
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCallbackUrl))]
    private string? callbackUrl;// 僅Dev模式時會接到Callback URL
    public bool HasCallbackUrl => !string.IsNullOrWhiteSpace(CallbackUrl);

    // Resend 冷卻
    int resendCooldown;
    public int ResendCooldown
    {
        get => resendCooldown;
        private set
        {
            // SetProperty returns true only when the value changes, so the label and Resend's
            // state are refreshed once per countdown step.
            if (SetProperty(ref resendCooldown, value))
            {
                OnPropertyChanged(nameof(ResendText));
                ((Command)ResendCommand).ChangeCanExecute();
            }
        }
    }
    /// <summary>
    /// A cooldown of 42 puts the seconds left in the label, and at 0 the plain label comes back.
    /// </summary>
    public string ResendText => ResendCooldown > 0
        ? $"重寄驗證信（{ResendCooldown}s）"
        : "重寄驗證信";

    /// <summary>
    /// Only the length is checked: "12345" or a null Code disables Confirm, while any 6 characters
    /// enable it.
    /// </summary>
    public bool CanSubmit => !IsBusy && !string.IsNullOrWhiteSpace(UserId) && Code?.Length == 6;
    public bool CanResend => !IsBusy && !string.IsNullOrWhiteSpace(Email) && ResendCooldown == 0;

    // Command
    public ICommand ConfirmByCodeCommand { get; }
    public ICommand ResendCommand { get; }
    public ICommand CheckStatusCommand { get; }
    public ICommand OpenCallbackUrlCommand { get; }    // 開啟Callback Url

    public EmailVerifyViewModel(AuthApiClient authApi, IBaseApiClient apiClient) 
    {
        _authApi = authApi;

        ConfirmByCodeCommand = new Command(async () => await ConfirmByCodeAsync(), () => CanSubmit);
        ResendCommand = new Command(async () => await ResendAsync(), () => CanResend);
        CheckStatusCommand = new Command(async () => await RefreshStatusAsync());
        OpenCallbackUrlCommand = new Command(async () => await OpenCallbackUrlAsync());

        // UserId、信箱（以 SecureStorage 的 refresh token 取得）
        _ = InitFromTokenAsync();
    }

    /// <summary>
    /// The toolkit-generated property setters call these partial methods after a value changes.
    /// </summary>
    partial void OnEmailChanged(string? value)
    {
        ((Command)ResendCommand).ChangeCanExecute();
    }

    partial void OnCodeChanged(string value)
    {
        ((Command)ConfirmByCodeCommand).ChangeCanExecute();
    }

    partial void OnIsBusyChanged(bool value)
    {
        ((Command)ResendCommand).ChangeCanExecute();
        ((Command)ConfirmByCodeCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Any failure here, including a missing token or a refused refresh, leaves UserId and Email
    /// unset.
    /// </summary>
    async Task InitFromTokenAsync()
    {
        try
        {
            var refreshToken = await SecureStorage.Default.GetAsync("app_refresh_token");
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                return;
            }

            // refresh → 以回傳的 UserId、Email 為準（避免直接註冊過後，從擷取的本機資料為空）
            var result = await _authApi.RefreshAsync(refreshToken, CancellationToken.None);
            if (!result.Success || result.Data == null)
            {
                return;
            }
            UserId = result.Data.UserId;
            Email = result.Data.Email;
            if (result.Data.EmailVerified)
            {
                await Shell.Current.GoToAsync("///mylibrary");    // 已經驗證，當她是誤入此頁。
            }
        }
        catch (Exception _)
        {
            // 忽略初始化刷新失敗（可能是未登入、無網路等）
        }
    }


    // ⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐ 閰證碼 ⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐
    private async Task ConfirmByCodeAsync()
    {
        if (!CanSubmit)
        {
            return;
        }// 若驗證碼不是 6 碼則退回

        // Setting IsBusy to true disables both Confirm and Resend through OnIsBusyChanged until
        // the finally block clears it.
        IsBusy = true;
        Message = "";

        try
        {
            // UserId is non-empty here because CanSubmit checked it.
            var r = await _authApi.ConfirmEmailByCodeAsync(UserId!, Code, CancellationToken.None);
            if (r.Success && r.Data is not null)
            {
                Message = "驗證成功！";
                await Shell.Current.DisplayAlertAsync("資訊", Message, "OK");
                await Shell.Current.GoToAsync("///mylibrary");	//  成功後進入主畫面
            }
            else
            {
                Message = r.Message ?? "驗證失敗，請確認驗證碼。";
                await Shell.Current.DisplayAlertAsync("錯誤", Message, "OK");
            }
        }
        catch (Exception _)
        {
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ⭐⭐⭐⭐⭐⭐⭐⭐⭐重寄驗證信⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐
    async Task ResendAsync()
    {
        if (!CanResend)
        {
            return;
        }

        IsBusy = true;
        Message = "";
        try
        {
            var resp = await _authApi.RequestEmailConfirmAsync(Email!, CancellationToken.None);
            // A successful response counts as success; callbackUrl is read only when present
            // (dev mode). Otherwise the error alert is shown.
            if (resp.Success)
            {
                // A response without callbackUrl sets this to null, which hides the link through
                // HasCallbackUrl.
                CallbackUrl = resp.Data.TryGetProperty("callbackUrl", out var cb) ? cb.GetString() : null;
                Message = "驗證信已寄出，請查收。";
                // Not awaited, so IsBusy clears right away while the countdown keeps Resend
                // disabled for that time.
                _ = StartCooldownAsync();
            }
            else
            {
                Message = resp.Message ?? "重寄失敗，請稍後再試。";
                await Shell.Current.DisplayAlertAsync("錯誤", Message, "OK");
            }
        }
        catch (Exception ex)
        {
            Message = "連線失敗：" + ex.Message;
            await Shell.Current.DisplayAlertAsync("錯誤", Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    
    // ⭐⭐⭐⭐⭐⭐⭐⭐倒數計時⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐
    async Task StartCooldownAsync(int seconds = 60)
    {
        // Each step waits about one second and lowers the count through the setter, so 60 reaches
        // 0 after about 60 seconds; there is no token to stop it early.
        ResendCooldown = seconds;
        while (ResendCooldown > 0)
        {
            await Task.Delay(1000);
            --ResendCooldown;
        }
    }

    
    // ⭐⭐⭐⭐⭐⭐⭐⭐⭐⭐重整驗證狀態⭐⭐⭐⭐⭐⭐⭐
    async Task RefreshStatusAsync()
    {
        // Check Status has no can-execute test, so it can run while another request is busy, and
        // IsBusy is set either way.
        IsBusy = true; 
        Message = "";
        try
        {
            var refreshToken = await SecureStorage.Default.GetAsync("app_refresh_token");
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                Message = "尚未登入"; 
                return;
            }

            var r = await _authApi.RefreshAsync(refreshToken, CancellationToken.None);
            if (r.Success)
            {
                // Either flag on its own is enough to treat the address as verified.
                if ((r.Data.EmailVerified == true) || (r.Data.Status == Zalrator.Contracts.Shared.AccountStatus.Verified))
                {
                    await Shell.Current.GoToAsync("///mylibrary");    // 已驗證 → 回主頁
                    return;
                }
                Email = r.Data.Email; // 可能伺服器回來已更新 email
                Message = "尚未完成驗證，請到信箱查看信件或輸入 6 碼。";
            }
             // A refused refresh ends here with Message still empty.
             return;
        }
        catch (Exception ex)
        {
            Message = "無法刷新狀態：" + ex.Message;
            return;
        }
        finally { IsBusy = false; }
    }


    async Task OpenCallbackUrlAsync()
    {
        // With no callback URL, the command does nothing.
        if (string.IsNullOrWhiteSpace(CallbackUrl))
        {
            return;
        }
        try { 
            // A string that is not a valid absolute URI makes the Uri constructor throw, and that,
            // like a launch failure, ends the call with nothing shown.
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(CallbackUrl)); 
        }
        catch 
        { 
        }
    }
}
