/*
 * Drives a two-step password reset screen. The user first requests a verification code for an
 * email address, then submits that code with a new password. Each input setter raises its own
 * change and then calls Update, which re-queries both commands and republishes CanSend and
 * CanReset, so the buttons follow the current field values. SendAsync and ResetAsync share IsBusy
 * and Message. IsBusy is set before each network call and cleared in finally, which keeps both
 * commands disabled while either request is running. A successful send starts a 60-second
 * countdown in Cooldown, and the send command stays disabled until it reaches zero.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Zalrator.Contracts.Shared;
using RenraVel.Services.Api;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace RenraVel.ViewModels
{
    public class ForgetPasswordViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// Injected client used by both the send-code and the reset request.
        /// </summary>
        private readonly AuthApiClient _authApi;

        private string _email = "";
        private string _code = "";
        private string _newPassword = "";
        private string _confirmPassword = "";
        private string _message = "";
        private bool _isBusy;
        private string? _callbackUrl;   // dev mode 回傳的 reset URL
        private int _cooldown;  // 冷卻剩餘秒數（0 = 可操作）

        public string Email
        {
            get => _email; set
            {
                _email = value; OnChanged(); Update();
            }
        }

        public string Code
        {
            get => _code; set
            {
                _code = value; OnChanged(); Update();
            }
        }

        public string NewPassword
        {
            get => _newPassword; set
            {
                _newPassword = value; OnChanged(); Update();
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword; set
            {
                _confirmPassword = value; OnChanged(); Update();
            }
        }

        public string Message
        {
            get => _message; set
            {
                _message = value; OnChanged();
            }
        }

        /// <summary>
        /// The setter calls Update because both CanSend and CanReset depend on IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy; set
            {
                _isBusy = value; OnChanged(); Update();
            }
        }

        /// <summary>dev mode 下直接顯示 Reset URL（production 為 null）</summary>
        public string? CallbackUrl
        {
            get => _callbackUrl;
            set
            {
                // HasCallbackUrl is computed from this value, so its change has to be raised here
                // by hand or bindings to it would go stale.
                _callbackUrl = value; OnChanged(); OnChanged(nameof(HasCallbackUrl));
            }
        }

        public bool HasCallbackUrl => !string.IsNullOrWhiteSpace(CallbackUrl);

        /// <summary>冷卻剩餘秒數</summary>
        public int Cooldown
        {
            get => _cooldown;
            // Only StartCooldownAsync changes this value. Each tick refreshes SendButtonText and,
            // through Update, CanSend, so the send button is enabled again when the count reaches
            // 0.
            private set
            {
                _cooldown = value;
                OnChanged();
                OnChanged(nameof(SendButtonText));
                Update();
            }
        }

        /// <summary>
        /// The remaining seconds are appended while counting; for example, with Cooldown at 42 the
        /// label ends in "（42s）".
        /// </summary>
        public string SendButtonText => Cooldown > 0 ? $"寄送驗證碼（{Cooldown}s）" : "寄送驗證碼";

        public bool CanSend => !IsBusy && IsValidEmail(Email) && Cooldown == 0;

        /// <summary>
        /// The code must be exactly six characters, counted before ResetAsync trims it. The
        /// password must match its confirmation and have at least six characters, so "abc12" is
        /// rejected.
        /// </summary>
        public bool CanReset =>
            !IsBusy &&
            IsValidEmail(Email) &&
            Code?.Length == 6 &&
            !string.IsNullOrWhiteSpace(NewPassword) &&
            NewPassword == ConfirmPassword &&
            NewPassword.Length >= 6;

        public ICommand SendCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand OpenCallbackUrlCommand { get; }

        public ForgetPasswordViewModel(AuthApiClient authApi)
        {
            _authApi = authApi;
            // Command calls these canExecute delegates again only when ChangeCanExecute is raised,
            // which is why every relevant setter goes through Update.
            SendCommand = new Command(async () => await SendAsync(), () => CanSend);
            ResetCommand = new Command(async () => await ResetAsync(), () => CanReset);
            OpenCallbackUrlCommand = new Command(async () => await OpenCallbackUrlAsync());
        }

        private async Task SendAsync()
        {
            // The condition is checked again here because Execute can be called without consulting
            // CanExecute.
            if (!CanSend)
            {
                return;
            }

            IsBusy = true;
            Message = "";
            // Any link from an earlier request is cleared, so it is not shown for this new one.
            CallbackUrl = null;
            try
            {
                var res = await _authApi.ForgetPasswordAsync(Email.Trim(), CancellationToken.None);
                // A successful response counts as a sent code; callbackUrl is read only when
                // present. Otherwise the server message or a fallback text is shown.
                if (res.Success)
                {
                    Message = "已寄出驗證碼，請至信箱查看。";
                    // When the property is missing, the value falls back to null, so
                    // HasCallbackUrl turns false.
                    CallbackUrl = res.Data.TryGetProperty("callbackUrl", out var urlEl) ? urlEl.ToString() : null;

                    // 60 秒防重送冷卻 (not awaited: the page stays usable to reset meanwhile)
                    _ = StartCooldownAsync(60);
                }
                else
                {
                    Message = res.Message ?? "寄送失敗，請稍後再試。";
                }
            }
            catch (Exception ex)
            {
                Message = "連線失敗：" + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ResetAsync()
        {
            if (!CanReset)
            {
                return;
            }

            IsBusy = true;
            Message = "";
            try
            {
                // Only the email and the code are trimmed. The password is sent exactly as typed,
                // including any spaces.
                var dto = new ResetPasswordByCodeDto(Email.Trim(), Code.Trim(), NewPassword);
                var res = await _authApi.ResetPasswordByCodeAsync(dto, CancellationToken.None);
                if (res.Success)
                {
                    Message = "密碼重設成功！";
                    // ".." pops back to the previous page in Shell navigation.
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    Message = res.Message ?? "重設失敗，請確認驗證碼與Email無誤。";
                }
            }
            catch (Exception ex)
            {
                Message = "連線失敗：" + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The count goes down in one-second steps. A start value of 60 takes about 60 delays, and
        /// each decrement runs through the Cooldown setter.
        /// </summary>
        private async Task StartCooldownAsync(int seconds)
        {
            Cooldown = seconds;
            while (Cooldown > 0)
            {
                await Task.Delay(1000);
                Cooldown--;
            }
        }

        private async Task OpenCallbackUrlAsync()
        {
            if (string.IsNullOrWhiteSpace(CallbackUrl))
            {
                return;
            }

            try
            {
                // new Uri throws on text that is not an absolute URI, and the catch below absorbs
                // that exception as well.
                await Launcher.OpenAsync(new Uri(CallbackUrl));
            }
            catch
            {
                /* 不支援外部瀏覽器或沙盒環境時靜默失敗 */
            }
        }

        private static bool IsValidEmail(string email) =>
            !string.IsNullOrWhiteSpace(email) &&
            Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        // Raised through ObservableObject's PropertyChanged, the event that bindings subscribe to.
        private void OnChanged([CallerMemberName] string? n = null) =>
            OnPropertyChanged(n);

        /// <summary>
        /// Both commands are re-queried first, and then the two flags are republished for bindings.
        /// </summary>
        private void Update()
        {
            (SendCommand as Command)?.ChangeCanExecute();
            (ResetCommand as Command)?.ChangeCanExecute();
            // The buttons' IsEnabled is bound to these two as well.
            OnChanged(nameof(CanSend));
            OnChanged(nameof(CanReset));
        }
    }
}
