/*
 * Backs a change-password form where the three password fields and IsBusy each raise
 * PropertyChanged and re-query ChangeCommand, which runs only while CanSubmit holds and no request
 * is in flight. A submit sends the current and new password with device details. Success shows an
 * alert and goes to the library. A refused request or a thrown exception leaves a message, which
 * is shown in an alert once IsBusy is cleared.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using RenraVel.Services.Api;

namespace RenraVel.ViewModels
{
    public class ChangePasswordViewModel : INotifyPropertyChanged
    {
        private readonly AuthApiClient _authApi;

        public event PropertyChangedEventHandler? PropertyChanged;

        string? _message = "";
        public string? Message { get => _message; set { _message = value; OnChanged(); } }

        string _currentPassword = "";
        public string CurrentPassword { get => _currentPassword; set { _currentPassword = value; OnChanged(); UpdateCanExec(); } }

        string _newPassword = "";
        public string NewPassword { get => _newPassword; set { _newPassword = value; OnChanged(); UpdateCanExec(); } }

        string _confirmNewPassword = "";
        public string ConfirmNewPassword { get => _confirmNewPassword; set { _confirmNewPassword = value; OnChanged(); UpdateCanExec(); } }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnChanged(); UpdateCanExec(); }
        }


        /// <summary>
        /// New and confirm must match exactly and be at least 6 characters, so "abc123" twice
        /// passes and "abc12" twice fails; whitespace-only entries count as empty. This property
        /// raises no PropertyChanged of its own.
        /// </summary>
        public bool CanSubmit =>
            !string.IsNullOrWhiteSpace(CurrentPassword) &&
            !string.IsNullOrWhiteSpace(NewPassword) &&
            !string.IsNullOrWhiteSpace(ConfirmNewPassword) &&
              NewPassword == ConfirmNewPassword &&
            NewPassword.Length >= 6;

        public ICommand ChangeCommand { get; }

        public ChangePasswordViewModel(AuthApiClient authApi)  
        {
            _authApi = authApi;
            // The can-execute test adds !IsBusy, so a second tap cannot start another request
            // while one is running.
            ChangeCommand = new Command(async () => await ChangeAsync(), () => CanSubmit && !IsBusy);
        }

        private async Task ChangeAsync()
        {
            if (!CanSubmit)
            {
                return;
            }

            IsBusy = true;
            Message = "";

            try
            {
                var dto = new Zalrator.Contracts.Shared.ChangePasswordDto(CurrentPassword, NewPassword,
                     RenraVel.Helpers.DeviceHelper.GetDeviceDto());
                var result = await _authApi.ChangePasswordAsync(dto, CancellationToken.None);

                if (result.Success)
                {
                    Message = "密碼已變更。";
                    await Shell.Current.DisplayAlertAsync("Info", Message, "OK");

                    // 回到主畫面
                    await Shell.Current.GoToAsync("///mylibrary");
                    // Returning here skips the alert at the end, so a success shows only the info
                    // alert.
                    return;
                }
                else
                {
                    Message = $"變更密碼失敗，請確認目前密碼是否正確。\r\n{result.Message}";
                }
            }
            catch (Exception ex)
            {
                Message = $"連線失敗：\r\n{ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
            // Both the refused path and the exception path reach this alert, and by then IsBusy is
            // already false.
            await Shell.Current.DisplayAlertAsync("Alert", Message, "OK");
        }

        void OnChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

        void UpdateCanExec()
        {
            (ChangeCommand as Command)?.ChangeCanExecute();
        }
    }
}
