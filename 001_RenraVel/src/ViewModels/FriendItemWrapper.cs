/*
 * Wraps one friend link for display in a list and exposes its actions as commands generated from
 * the RelayCommand methods. The constructor copies the link's fields into observable properties,
 * and the actions then work from LinkUid. Every action except Share asks for confirmation, calls
 * the matching IFriendLocalService method with LinkUid, and then awaits the reload callback from
 * the owner so the list is rebuilt. Any exception from either call is shown in an alert. Share
 * instead navigates to the share page with the friend's id and name.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Services.LocalServices;
using Zalrator.Contracts.Shared;
using Zalrator.Domain;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace RenraVel.ViewModels
{
    public partial class FriendItemWrapper : ObservableObject
    {
        private readonly IFriendLocalService _friendService;
        /// <summary>
        /// Supplied by the owning list and awaited after each successful service call. If it
        /// throws, the surrounding catch shows the alert just as it does for a service failure.
        /// </summary>
        private readonly Func<Task> _reload;
        private readonly string _currentUserId;
        public FriendDto Summary { get; }

        /// <summary>
        /// The toolkit generates a public LinkUid property with change notification from this
        /// field; the same applies to the fields below.
        /// </summary>
        [ObservableProperty]
        private string linkUid = string.Empty;
        [ObservableProperty]
        private string userId = string.Empty;
        [ObservableProperty]
        private string displayName = string.Empty;
        [ObservableProperty]
        private string email = string.Empty;
        [ObservableProperty]
        private string status = string.Empty;
        [ObservableProperty]
        private bool isIncomingRequest;

        public FriendItemWrapper(IFriendLocalService friendService, FriendLinkSummary f, Func<Task> reload, string currentUserId)
        {
            _friendService = friendService;
            _reload = reload;
            _currentUserId = currentUserId;
            LinkUid = f.LinkUid;
            UserId = f.FriendUserId;
            DisplayName = f.FriendName;
            Email = f.FriendEmail;
            // The status is kept as its ToString text for binding.
            Status = f.Status.ToString();
            IsIncomingRequest = f.IsIncomingRequest;
        }

        /// <summary>
        /// This generates AcceptCommand, an async command that runs this method.
        /// </summary>
        [RelayCommand]
        private async Task Accept()
        {
            // DisplayAlertAsync returns true only when the first button, "Yes", is tapped.
            bool answer = await Application.Current.MainPage.DisplayAlertAsync("Confirmation", "是否確認接受 ?", "Yes", "No");
            if (!answer)
            {
                return;
            }

            // With no link id there is nothing to act on, so the method returns silently after the
            // dialog.
            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            try
            {
                await _friendService.AcceptAsync(LinkUid);
                // The list is reloaded only after the service call succeeds. A failure skips the
                // reload and goes straight to the alert.
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task Reject()
        {
            bool answer = await Application.Current.MainPage.DisplayAlertAsync("Confirmation", "是否拒絕?", "Yes", "No");
            if (!answer)
            {
                return;
            }

            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            try
            {
                await _friendService.RejectAsync(LinkUid);
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task Cancel()
        {
            bool answer = await Application.Current.MainPage.DisplayAlertAsync("Confirmation", "是否取消?", "Yes", "No");
            if (!answer)
            {
                return;
            }

            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            try
            {
                await _friendService.CancelAsync(LinkUid);
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task Share()
        {
            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            // Navigates by route to the share page and passes the dictionary as navigation
            // parameters. The target page must read them under exactly these two keys.
            await Shell.Current.GoToAsync($"/{nameof(RenraVel.Views.ShareToFriendPage)}", new Dictionary<string, object>
            {
                ["TargetUserId"] = UserId,
                ["TargetDisplay"] = DisplayName
            });
        }

        [RelayCommand]
        private async Task Remove()
        {
            var answer = await Shell.Current.DisplayAlertAsync("確認", "確定要移除好友嗎？", "移除", "取消");
            if (!answer)
            {
                return;
            }

            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            try
            {
                await _friendService.RemoveFriendAsync(LinkUid);
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task Block()
        {
            // Here the link id is checked before the prompt, so no dialog appears when there is no
            // link.
            if (string.IsNullOrEmpty(LinkUid))
            {
                return;
            }

            var answer = await Shell.Current.DisplayAlertAsync("確認", "確定要封鎖嗎？", "封鎖", "取消");
            if (!answer)
            {
                return;
            }

            try
            {
                await _friendService.BlockAsync(LinkUid);
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task Unblock()
        {
            // Returns without prompting when UserId is empty.
            if (string.IsNullOrEmpty(UserId))
            {
                return;
            }

            var answer = await Shell.Current.DisplayAlertAsync("確認", "確定要解除封鎖嗎？", "解除封鎖", "取消");
            if (!answer)
            {
                return;
            }

            try
            {
                // As with the other actions, the service call receives LinkUid.
                await _friendService.UnblockAsync(LinkUid);
                await _reload();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }
    }
}
