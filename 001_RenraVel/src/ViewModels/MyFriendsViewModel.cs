/*
 * Loads the signed-in user's friend links from the local friend service and sorts them into four
 * bindable lists: accepted friends, incoming and outgoing pending requests, and blocked users.
 * InitializeAsync fetches the list and hands it to RefreshListAsync, which rebuilds every
 * collection. Each item wrapper gets InitializeAsync so it can trigger a full reload.
 * SendRequestAsync posts a request from the AddTarget and Note fields and reloads on success; load
 * and send errors surface as an alert.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using Zalrator.Domain;
using RenraVel.Models;
using RenraVel.Services.LocalServices;
using FriendItemWrapperLocal = RenraVel.ViewModels.FriendItemWrapper;

namespace RenraVel.ViewModels
{
    public partial class MyFriendsViewModel : ObservableObject
    {
        private readonly IFriendLocalService _friendService;

        public ObservableCollection<FriendItemWrapperLocal> Friends { get; } = new();
        public ObservableCollection<FriendItemWrapperLocal> Incoming { get; } = new();
        public ObservableCollection<FriendItemWrapperLocal> Outgoing { get; } = new();
        public ObservableCollection<FriendItemWrapperLocal> Blocked { get; } = new();

        [ObservableProperty]
        private string addTarget = string.Empty;

        [ObservableProperty]
        private string note = string.Empty;

        public record FriendsUpdatedMessage;

        public MyFriendsViewModel(IFriendLocalService friendService)
        {
            _friendService = friendService;
        }

        public async Task InitializeAsync()
        {
            try
            {
                // Whenever the service invokes this lambda, it refetches the list and rebuilds the
                // collections, separately from this initial load.
                var friendList = await _friendService.GetFriendListAsync(async () =>
                {
                    var friendList = await _friendService.GetFriendListAsync();
                    await RefreshListAsync(friendList!);
                });
                var userId = UserSession.Instance.UserId;
                // Without a signed-in user id, the fetched list is not applied and the collections
                // keep their previous contents.
                if (string.IsNullOrWhiteSpace(userId))
                    return;

                await RefreshListAsync(friendList!);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        private async Task RefreshListAsync(List<FriendLinkSummary> friendList)
        {
            Friends.Clear();
            Incoming.Clear();
            Outgoing.Clear();
            Blocked.Clear();

            var uid = UserSession.Instance.UserId;
            // With no user id the lists stay empty, since they were already cleared above.
            if (string.IsNullOrWhiteSpace(uid))
                return;

            Friends.Clear();
            Incoming.Clear();
            Outgoing.Clear();
            Blocked.Clear();

            foreach (var member in friendList)
            {
                // The wrapper receives InitializeAsync as its reload action, plus the current user
                // id.
                var item = new FriendItemWrapperLocal(
                    _friendService,
                    member,
                    InitializeAsync,
                    uid
                );

                // Links whose status is not Accepted, Pending or Blocked are left out of every
                // list.
                switch (member.Status)
                {
                    case FriendStatus.Accepted:
                        Friends.Add(item);
                        break;

                    // Pending links are split by direction: requests from others go to Incoming,
                    // requests this user sent go to Outgoing.
                    case FriendStatus.Pending:
                        if (member.IsIncomingRequest)
                            Incoming.Add(item);
                        else
                            Outgoing.Add(item);
                        break;

                    case FriendStatus.Blocked:
                        Blocked.Add(item);
                        break;
                }
            }

            // force UI refresh
            OnPropertyChanged(nameof(Friends));
        }

        [RelayCommand]
        public async Task SendRequestAsync()
        {
            try
            {
                var ok = await _friendService.SendRequestAsync(AddTarget, Note);
                // A false result keeps the typed target and note; only a successful send clears
                // them and reloads.
                if (!ok) return;

                AddTarget = "";
                Note = "";

                await InitializeAsync();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }
    }
}
