/*
 * Drives an admin member list: a keyword search fetched page by page from the remote members API,
 * with a summary header. Construction starts a page-1 search without awaiting it; the search and
 * clear commands both go through SearchAsync, which turns away non-admins and replaces Items with
 * each successful page.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using RenraVel.Models;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using Microsoft.Maui.Controls;

namespace RenraVel.ViewModels
{
    public partial class RoleItemVm : ObservableObject
    {
        /// <summary>
        /// Pairs a fixed role name with a bindable assigned flag; only the flag raises change
        /// notifications.
        /// </summary>
        public string Name { get; }
        [ObservableProperty] private bool assigned;
        public RoleItemVm(string name, bool assigned) { Name = name; this.assigned = assigned; }
    }

    public partial class MembersViewModel : ObservableObject
    {
        private readonly IAdminMembersApi _api;

        [ObservableProperty] private string? keyword;
        [ObservableProperty] private ObservableCollection<MemberListItemDto> items = new();
        [ObservableProperty] private string headerSummary = "尚未載入";
        [ObservableProperty] private bool hasMore;
        [ObservableProperty] private int pageNumber = 1;

        private const int PageSize = 10;

        public MembersViewModel(IAdminMembersApi api)
        {
            _api = api;
            // 進頁就拉第一頁
            _ = SearchAsync(1);
        }

        [RelayCommand]
        public async Task SearchAsync(int pageNum = 1, CancellationToken ct = default)
        {
            // Non-admins get an alert and are sent back one navigation level; nothing is fetched
            // and Items keeps its contents.
            if (!UserSession.Instance.IsAdmin)
            {
                await Shell.Current.DisplayAlertAsync("拒絕存取", "此功能僅限管理人員。", "OK");
                await Shell.Current.GoToAsync("..");
                return;
            }
            PageNumber = pageNum;
            var r = await _api.SearchAsync(Keyword, PageNumber, PageSize, ct);
            // A failed response leaves the previous page, HasMore and header untouched, and shows
            // no message.
            if (!r.Success)
                return;

            var (members, hasMore) = r.Data;
            Items.Clear();
            foreach (var member in members)
                Items.Add(member);

            HasMore = hasMore;
            // The count covers only the rows of this page, at most PageSize (10); the suffix
            // appears only when the API reports more pages.
            HeaderSummary = $"共 {Items.Count} 筆{(HasMore ? "（尚有更多…）" : "")}";
        }

        [RelayCommand]
        private Task ClearAsync()
        {
            Keyword = null;
            // Resets to page 1 with no keyword filter.
            return SearchAsync();
        }

        [RelayCommand]
        private async Task OpenDetailAsync(string userId)
        {
            // 帶參數導頁到 MemberDetailPage
            await Shell.Current.GoToAsync($"MemberDetailPage?userId={Uri.EscapeDataString(userId)}");
        }
    }
}
