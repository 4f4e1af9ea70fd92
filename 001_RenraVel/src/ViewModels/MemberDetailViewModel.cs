/*
 * Shows an admin view of one member: profile, credit totals, a page of credit transactions,
 * subscription and payment history, and roles, all fetched from remote APIs into bindable
 * properties and collections. Setting UserId through navigation starts LoadAsync, and changes to
 * the filters or the page number reload it. Admins can also adjust points and assign or remove
 * roles; each successful change reloads the current page. LoadAsync must fill Detail before
 * LoadRolesAsync runs, because role loading and toggling return early without it. _currentRoles
 * and _suppressRoleToggle are shared between the load and toggle paths.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using Zalrator.Contracts.Extensions;
using Zalrator.Domain.Options;
using RenraVel.Services.Remote;
using RenraVel.Models;
using Microsoft.Maui.ApplicationModel;

namespace RenraVel.ViewModels;

[QueryProperty(nameof(UserId), "userId")]
public partial class MemberDetailViewModel : ObservableObject
{
    /// <summary>
    /// Read from the session singleton on every access. AdjustPointsAsync returns silently when it
    /// is false, while LoadAsync shows an alert and navigates back.
    /// </summary>
    public bool IsAdmin => UserSession.Instance.IsAdmin;

    private readonly IAdminMembersApi _adminApi;
    private readonly IUserCreditApiClient _creditApi;

    [ObservableProperty] private string? userId;
    [ObservableProperty] private MemberDetailDto? detail;

    public List<SettingOption> CreditSourceOptions { get; } = EnumOptions.ToSettingOptions<CreditSource>();
    public List<SettingOption> GroupByOptions { get; } = EnumOptions.ToSettingOptions<GroupByDate>();

    public ObservableCollection<CreditTransactionDto> Transactions { get; } = new();
    public ObservableCollection<SubscriptionHistoryRowVm> SubscriptionRows { get; } = new();

    public ObservableCollection<PaymentOrderRowVm> PaymentRows { get; } = new();

    public ObservableCollection<RoleItemVm> RoleItems { get; } = new();

    /// <summary>
    /// Case-insensitive set of the member's roles. ToggleRoleAsync checks it to skip requests that
    /// would not change anything, and each LoadAsync replaces it.
    /// </summary>
    private HashSet<string> _currentRoles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// True while RoleItems is being rebuilt or a role request is in flight. ToggleRoleAsync
    /// ignores calls while it is set.
    /// </summary>
    private bool _suppressRoleToggle;

    [ObservableProperty] private decimal totalCredits;
    [ObservableProperty] private decimal? totalCost;
    [ObservableProperty] private decimal? totalAuUsed;
    [ObservableProperty] private string rolesJoined = "";
    [ObservableProperty] private string? subscriptionStartedAt;
    [ObservableProperty] private string? subscriptionEndsAt;

    [ObservableProperty] private string? adjustDelta;
    [ObservableProperty] private string? adjustReason;

    [ObservableProperty]
    private SettingOption? selectedCreditSource;

    [ObservableProperty]
    private SettingOption? selectedGroupBy;


    [ObservableProperty]
    private int totalPages = 100; // Default 100

    [ObservableProperty]
    private int pageNumber = 1;
    /// <summary>
    /// Sent as the page size to GetAdminDetailAsync.
    /// </summary>
    const int PageSize = 10;

    /// <summary>
    /// A null or empty id never triggers a load, nor do the filter handlers below before an id is
    /// set.
    /// </summary>
    partial void OnUserIdChanged(string? value)
    {
        if (!string.IsNullOrEmpty(value))
            _ = LoadAsync();
    }

    // Partial method: called automatically when SelectedCreditSource changes
    partial void OnSelectedCreditSourceChanged(SettingOption? value)
    {
        if (!string.IsNullOrEmpty(UserId))
            _ = LoadAsync();
    }
    partial void OnSelectedGroupByChanged(SettingOption? value)
    {
        if (!string.IsNullOrEmpty(UserId))
            _ = LoadAsync();
    }

    /// <summary>
    /// Unlike the filter handlers, this one reloads even when UserId is not set.
    /// </summary>
    partial void OnPageNumberChanged(int value)
    {
        _ = LoadAsync(value);
    }


    public MemberDetailViewModel(IAdminMembersApi adminApi, IUserCreditApiClient creditApi)
    {
        _adminApi = adminApi;
        _creditApi = creditApi;
        // Setting the defaults here fires the change handlers, which load nothing before UserId is
        // known.
        SelectedCreditSource = EnumOptions.FindOption(CreditSourceOptions, CreditSource.None);
        SelectedGroupBy = EnumOptions.FindOption(GroupByOptions, GroupByDate.ByDay);
    }



    [RelayCommand]
    private async Task AdjustPointsAsync(CancellationToken ct = default)
    {
        if (!IsAdmin) return;
        if (Detail is null) return;

        // "5" and "-3" parse and pass, but "0", "1.5", "abc" and an empty value all show the input
        // alert.
        if (!int.TryParse(AdjustDelta, out var delta) || delta == 0)
        {
            await Shell.Current.DisplayAlertAsync("輸入錯誤", "請輸入非 0 的整數點數。", "OK");
            return;
        }

        if (string.IsNullOrWhiteSpace(AdjustReason))
        {
            await Shell.Current.DisplayAlertAsync("輸入錯誤", "請填寫調整理由。", "OK");
            return;
        }

        var adjust = await _creditApi.AdjustPointsAsync(Detail.UserId, delta, AdjustReason, null, ct); 
        if (!adjust.Success)
        {
            await Shell.Current.DisplayAlertAsync("Alert"
                , "點數調整失敗!"
                , "OK");
            return;
        }

        // Reloads the current page so the totals and transactions include the adjustment before
        // the inputs are cleared.
        await LoadAsync(PageNumber, ct);
        AdjustDelta = null;
        AdjustReason = null;

        await Shell.Current.DisplayAlertAsync("成功", "點數已調整。", "OK");
    }



    /// <summary>
    /// Returns after navigating back if the user is not an admin. Otherwise it fetches the detail,
    /// transactions, subscription history and roles in that order.
    /// </summary>
    public async Task LoadAsync(int pageNum = 1, CancellationToken ct = default)
    {
        if (!IsAdmin)
        {
            await Shell.Current.DisplayAlertAsync("拒絕存取", "此功能僅限管理人員。", "OK");
            await Shell.Current.GoToAsync("..");
            return;

        }


        // Parse string values into enum types
        var creditSource = EnumOptions.ParseValue<CreditSource>(SelectedCreditSource?.Value ?? CreditSource.None.ToString(), CreditSource.None);
        // A missing selection is read as ByDay, while an unparseable value falls back to None (no grouping).
        var groupByDate = EnumOptions.ParseValue<GroupByDate>(SelectedGroupBy?.Value ?? GroupByDate.ByDay.ToString(), GroupByDate.None);


        // Stored before the request so the fetch and the later transaction call use the same page.
        PageNumber = pageNum;

        var d = await _adminApi.GetAdminDetailAsync(UserId, PageNumber, PageSize, groupByDate, creditSource, ct);
        Detail = d.Data;

        RolesJoined = string.Join(", ", Detail?.Roles ?? Array.Empty<string>());

        // Format subscription dates
        var startedAt = Detail?.Subscription?.StartedAt;
        // A start of DateTimeOffset.MinValue counts as no start and becomes an empty string,
        // whereas a missing end becomes null.
        SubscriptionStartedAt = startedAt.HasValue && startedAt.Value != DateTimeOffset.MinValue
            ? startedAt.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm")
            : "";

        SubscriptionEndsAt = Detail?.Subscription?.EndsAt is { } endsAt
            ? endsAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm")
            : null;

        // Missing credit data shows as 0 for all three totals.
        TotalCredits = Detail?.Credits?.TotalCredits ?? 0;
        TotalCost = Detail?.Credits?.TotalCost ?? 0;
        TotalAuUsed = Detail?.Credits?.TotalAuUsed ?? 0;

        _currentRoles = new HashSet<string>(Detail?.Roles ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);

        // The transaction list comes from this second call for the same page, not from the
        // filtered detail above.
        var complete = await _adminApi.GetDetailAsync(userId: UserId, page: PageNumber);

        Transactions.Clear();
        if (complete.Data?.Credits?.Transactions is not null)
            foreach (var t in complete.Data.Credits.Transactions)
                Transactions.Add(t);

        // The ! operator assumes the response has data. Both lists are shown newest first.
        var subHistory = (await _adminApi.GetSubscriptionHistoryAsync(ct)).Data!;
        SubscriptionRows.Clear();
        foreach (var row in subHistory.Subscriptions.OrderByDescending(x => x.StartedAt))
            SubscriptionRows.Add(new SubscriptionHistoryRowVm(row));

        PaymentRows.Clear();
        foreach (var row in subHistory.Payments.OrderByDescending(x => x.CreatedAt))
            PaymentRows.Add(new PaymentOrderRowVm(row));

        // Runs last because it needs the Detail set above.
        await LoadRolesAsync(ct);

    }

    /// <summary>
    /// Pull-to-refresh of the page: reloads the page of transactions now shown.
    /// </summary>
    [RelayCommand]
    private Task RefreshAsync(CancellationToken ct) => LoadAsync(PageNumber, ct);

    /// <summary>
    /// Lets the view ignore switch events raised while the role list is rebuilt or a request is
    /// pending.
    /// </summary>
    public bool IsSuppressingRoleToggle => _suppressRoleToggle;


    public async Task LoadRolesAsync(CancellationToken ct = default)
    {
        if (Detail is null) return;

        var allRoles = (await _adminApi.GetRolesAsync(ct)).Data!;

        var userRoles = Detail?.Roles ?? Array.Empty<string>();

        _suppressRoleToggle = true;
        try
        {
            RoleItems.Clear();
            // System roles come first, then the others by name: system "Admin" and "Owner" come
            // before non-system "Editor".
            foreach (var r in allRoles.OrderBy(x => x.IsSystem ? 0 : 1).ThenBy(x => x.Name)) // System roles first, then by name
                RoleItems.Add(new RoleItemVm(r.Name, userRoles.Contains(r.Name, StringComparer.OrdinalIgnoreCase)));
        }
        finally
        {
            // The flag is cleared on the main thread after a yield, so change events from the
            // newly bound items arrive while it is still set.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Yield();   // let pending events settle
                _suppressRoleToggle = false;
            });
        }
    }

    /// <summary>
    /// Sets the switch before calling the API, restores it on failure, and on success updates
    /// _currentRoles and reloads everything.
    /// </summary>
    public async Task ToggleRoleAsync(RoleItemVm item, bool assign, CancellationToken ct = default)
    {
        if (Detail is null) return;

        if (_suppressRoleToggle) return;

        var has = _currentRoles.Contains(item.Name);
        // A member who already holds "admin" and asks to assign "Admin" returns here, since the
        // set ignores case.
        if (assign == has) return; // No change

        _suppressRoleToggle = true;
        try
        {
            var old = item.Assigned;
            // Shown at once. The API result below decides whether it stays.
            item.Assigned = assign; // optimistic

            var r = await _adminApi.ToggleUserRoleAsync(Detail.UserId, item.Name, assign, ct);
            if (!r.Success)
            {
                item.Assigned = old; // rollback
                // Uses the server's message when one is given, otherwise a fixed text.
                await Shell.Current.DisplayAlertAsync("失敗", r.Message ?? "更新角色失敗", "OK");
                return;
            }

            // Update tracking
            if (assign) _currentRoles.Add(item.Name);
            else _currentRoles.Remove(item.Name);

            // Refresh to sync roles
            await LoadAsync(PageNumber, ct);
        }
        finally { _suppressRoleToggle = false; }
    }

}
