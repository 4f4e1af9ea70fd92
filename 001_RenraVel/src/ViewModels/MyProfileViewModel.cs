/*
 * Backs a profile screen for the signed-in user. LoadAsync requests the member detail for the
 * session's user id, then the subscription history. It copies the results into bindable properties
 * and three collections: credit transactions, subscription rows and payment rows. The two small
 * row classes wrap history DTOs and turn them into display strings. SaveAsync sends the edited
 * display name and shows an alert with the outcome. IsBusy is shared by load and save, so only one
 * of them runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using RenraVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
namespace RenraVel.ViewModels
{
    /// <summary>
    /// Wraps one payment-order DTO; every display property is recomputed from it on each read.
    /// </summary>
    public class PaymentOrderRowVm
    {
        public PaymentOrderHistoryDto Dto { get; }

        public PaymentOrderRowVm(PaymentOrderHistoryDto dto)
        {
            Dto = dto;
        }

        /// <summary>
        /// A null, empty or whitespace PlanId falls back to "Order " followed by OrderNo.
        /// </summary>
        public string Title => !string.IsNullOrWhiteSpace(Dto.PlanId) ? Dto.PlanId : "Order " + Dto.OrderNo;

        /// <summary>
        /// The "0" format rounds to a whole number, so 9.6 is shown as "10" followed by the
        /// currency.
        /// </summary>
        public string Amount => Dto.FinalAmount.ToString("0") + " " + Dto.Currency;

        public string StatusText => Dto.Status.ToString();

        /// <summary>
        /// Uses the paid time when there is one, otherwise the creation time.
        /// </summary>
        public string DateText => (Dto.PaidAt ?? Dto.CreatedAt).ToString("yyyy-MM-dd HH:mm");
    }

    public class SubscriptionHistoryRowVm
    {
        public SubscriptionHistoryDto Dto { get; }

        public SubscriptionHistoryRowVm(SubscriptionHistoryDto dto)
        {
            Dto = dto;
        }

        /// <summary>
        /// A blank PlanId leaves the plan code alone; otherwise the code and id are joined with " ·
        /// ".
        /// </summary>
        public string Title =>

            !string.IsNullOrWhiteSpace(Dto.PlanId)

                ? Dto.PlanCode + " · " + Dto.PlanId

                : Dto.PlanCode;

        /// <summary>
        /// With no end date the period stays open, showing only the start date and "~".
        /// </summary>
        public string Period =>
            Dto.EndedAt == null
                ? $"{Dto.StartedAt:yyyy-MM-dd} ~"
                : $"{Dto.StartedAt:yyyy-MM-dd} ~ {Dto.EndedAt:yyyy-MM-dd}";

        public string StatusText => Dto.Status.ToString();

        public string AutoRenewText => Dto.IsAutoRenew ? "Auto-renew: ON" : "Auto-renew: OFF";

        /// <summary>
        /// Empty only when both the provider and the transaction id are blank; if just one is
        /// blank, the separator still appears next to the other.
        /// </summary>
        public string PaymentText =>

            !string.IsNullOrWhiteSpace(Dto.PaymentProvider) || !string.IsNullOrWhiteSpace(Dto.PaymentTransactionId)

                ? Dto.PaymentProvider + " · " + Dto.PaymentTransactionId

                : "";
    }
    public partial class MyProfileViewModel : ObservableObject
    {
        private readonly AuthApiClient _authApiClient;
        private readonly IAdminMembersApi _adminApi;

        [ObservableProperty]
        private string userId = string.Empty;

        [ObservableProperty]
        private string displayName = string.Empty;

        [ObservableProperty]
        private string email = string.Empty;

        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private int totalPages = 100;

        [ObservableProperty]
        private int pageNumber = 1;

        [ObservableProperty]
        private string? subscriptionStartedAt;

        [ObservableProperty]
        private string? subscriptionEndsAt;

        [ObservableProperty]
        private decimal totalCredits;

        [ObservableProperty]
        private decimal? totalCost;

        [ObservableProperty]
        private decimal? totalAuUsed;

        [ObservableProperty]
        private MemberDetailDto? detail;

        [ObservableProperty]
        private string? errorMessage;


        /// <summary>
        /// Sent with PageNumber to GetDetailAsync as the page size for the member detail request.
        /// </summary>
        private const int PageSize = 2000;

        /// <summary>
        /// Refilled on each load from Detail.Credits.Transactions.
        /// </summary>
        public ObservableCollection<CreditTransactionDto> Transactions { get; } =
       [];
        public ObservableCollection<SubscriptionHistoryRowVm> SubscriptionRows { get; } =
        [];

        public ObservableCollection<PaymentOrderRowVm> PaymentRows { get; } =
            [];
        public MyProfileViewModel(AuthApiClient authApiClient, IAdminMembersApi adminApi)
        {
            _adminApi = adminApi;
            _authApiClient = authApiClient;
            // Loading starts from the constructor without being awaited; LoadAsync catches its own
            // exceptions and logs them.
            _ = LoadAsync();
        }

        [RelayCommand]
        public async Task LoadAsync(int pageNum = 1)
        {
            // This guard shares IsBusy with SaveAsync. A load requested while either one is
            // running is dropped, not queued.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Set before the request because the request sends this value.
                PageNumber = pageNum;
                UserId = UserSession.Instance.UserId;


                ServiceResult<MemberDetailDto> result =
     await _adminApi.GetDetailAsync(UserId, PageNumber, PageSize);

                Detail = result.Data;

                // Cleared before refilling so repeated loads replace entries rather than adding
                // duplicates.
                Transactions.Clear();
                if (Detail?.Credits?.Transactions != null)
                {
                    foreach (var item in Detail.Credits.Transactions)
                        Transactions.Add(item);
                }

                DisplayName = Detail.DisplayName;
                Email = Detail.Email;
                // Converted to local time and formatted; a missing date leaves the property null.
                SubscriptionStartedAt = Detail.Subscription.StartedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                SubscriptionEndsAt = Detail.Subscription.EndsAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                TotalCredits = Detail.Credits.TotalCredits;
                TotalCost = Detail.Credits.TotalCost;
                TotalAuUsed = Detail.Credits.TotalAuUsed;
                // History is fetched in a second request, only after the detail values have been
                // applied.
                ServiceResult<MyProfileSubscriptionHistoryDto> historyResult =
                await _adminApi.GetSubscriptionHistoryAsync();

                var history = historyResult.Data;

                #region subscription history
                SubscriptionRows.Clear();
                // Newest subscription first, by start time; payments below are sorted newest first
                // by creation time.
                foreach (var sub in history.Subscriptions.OrderByDescending(x => x.StartedAt))
                    SubscriptionRows.Add(new SubscriptionHistoryRowVm(sub));

                PaymentRows.Clear();
                foreach (var pay in history.Payments.OrderByDescending(x => x.CreatedAt))
                    PaymentRows.Add(new PaymentOrderRowVm(pay));
                #endregion subscription history

            }
            catch (Exception ex)
            {
                // On any exception, name and email fall back to the session values. Fields and
                // collections already set before the throw keep their new contents.
                DisplayName = UserSession.Instance.DisplayName;
                Email = UserSession.Instance.Email;
                RenraVel.Helpers.LogHelper.Error(ex.Message);
                return;
            }
            finally
            {
                // Runs on the catch's early return too, so the guard is always released.
                IsBusy = false;

            }
        }

        [RelayCommand]
        private async Task SaveAsync()
        {
            if (IsBusy)
                return;

            try
            {

                IsBusy = true;
                var req = new UpdateDisplayNameDto
                {
                    DisplayName = DisplayName
                };
                // Sends the bound DisplayName property as the new name.
                ServiceResult<bool> response = await _authApiClient.UpdateDisplayNameAsync(DisplayName);

                // Counts as success only when the call reports Success and its Data is true.
                if (response.Success && response.Data)
                {
                    await Shell.Current.DisplayAlertAsync("Success",
                      "Profile updated successfully.",
                      "OK");
                }
                else
                {
                    await Shell.Current.DisplayAlertAsync("Error",
                        "Failed to update profile.",
                        "OK");

                    return;
                }
            }
            finally
            {
                // There is no catch here, so exceptions from the call or the alerts propagate
                // after IsBusy is cleared.
                IsBusy = false;

            }
        }

        [RelayCommand]
        private async Task GoChangePasswordAsync()
        {
            // Navigates by the route name "ChangePasswordPage" through the current Shell.
            await Shell.Current.GoToAsync("ChangePasswordPage");
        }
    }
}
