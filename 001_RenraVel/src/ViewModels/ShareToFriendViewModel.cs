/*
 * Drives sharing the signed-in user's own lessons with one friend. InitializeAsync must run first:
 * it sets the owner from the session and the target, then loads the lesson search, the users the
 * selected lesson is shared with, and the first page of lessons already shared to this friend.
 * Selecting a lesson refreshes the target list, and sharing refreshes both lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.ReadModels;
using RenraVel.Helpers;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Models;

namespace RenraVel.ViewModels;

public partial class ShareToFriendViewModel : ObservableObject
{
    private readonly ILessonShareLocalService _shareService;
    private readonly IFriendLocalService _friendService;

    public ObservableCollection<LessonOption> LessonOptions { get; } = new();

    public ObservableCollection<ShareTargetUserWrapper> SharedTargets { get; } = new();

    public ObservableCollection<SharedLessonWrapper> SharedLessonsForTarget { get; } = new();

    [ObservableProperty]
    private string keyword;

    [ObservableProperty]
    private LessonOption? selectedLesson;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool isResultOpen;

    [ObservableProperty]
    private string ownerUserId = string.Empty;

    [ObservableProperty]
    private string targetUserId = string.Empty;

    [ObservableProperty]
    private string targetDisplay = string.Empty;

    [ObservableProperty]
    private string sharedLessonsKeyword;

    /// <summary>
    /// The page is 1-based and is reset to 1 on every full reload. Once a page comes back short,
    /// _sharedHasMore stops further loads until the next reset.
    /// </summary>
    private int _sharedPage = 1;
    private const int SharedPageSize = 30;
    private bool _sharedHasMore = true;
    /// <summary>
    /// Each target refresh increments this, so a refresh whose result arrives after a newer one has
    /// started can tell it is stale and drop its result.
    /// </summary>
    private int _targetsVersion;

    public ShareToFriendViewModel(
        ILessonShareLocalService shareService,
        IFriendLocalService friendService)
    {
        _shareService = shareService;
        _friendService = friendService;
    }

    public async Task InitializeAsync(string targetUserId, string targetDisplay)
    {
        // A blank id leaves OwnerUserId and TargetUserId empty, so Share and the shared-lesson
        // loads return without calling the service.
        if (string.IsNullOrWhiteSpace(targetUserId))
            return;

        OwnerUserId = UserSession.Instance.UserId;
        TargetUserId = targetUserId;
        var friend = await _friendService.GetFriendAsync(targetUserId);
        TargetDisplay = $" {friend.DisplayName} - {TargetUserId} - {friend.Email}";

        await SearchLessonsAsync();
        await RefreshTargetsAsync();
        await ReloadSharedLessonsAsync(reset: true);
    }

    [RelayCommand]
    private async Task SearchLessons() => await SearchLessonsAsync();

    private async Task SearchLessonsAsync()
    {
        // The list is cleared before the search is awaited, so the old options are gone while it
        // runs.
        LessonOptions.Clear();

        var items = await _shareService.SearchMyOwnLessonsAsync(
            OwnerUserId,
            Keyword,
            AppSettings.LangTarget,
            AppSettings.LangNative,
            20);

        foreach (var item in items)
            LessonOptions.Add(item);

        // This re-points the selection at the matching instance in the new results, by LessonUid.
        // If the lesson is missing, it takes the first option, or null when there are none. When
        // the value changes, the generated setter calls OnSelectedLessonChanged, which refreshes
        // the targets.
        if (SelectedLesson != null)
        {
            SelectedLesson = LessonOptions.FirstOrDefault(x => x.LessonUid == SelectedLesson.LessonUid)
                             ?? LessonOptions.FirstOrDefault();
        }
    }

    private async Task RefreshTargetsAsync()
    {
        SharedTargets.Clear();
        // The version is taken before the null check, so clearing the selection also voids any
        // refresh still pending. For example, a refresh for lesson A holds 1, then selecting B
        // makes it 2; when A's call returns, 1 != 2 and A's items are dropped.
        var version = ++_targetsVersion;

        if (SelectedLesson == null)
            return;

        var items = await _shareService.GetTargetsByLessonAsync(
            OwnerUserId,
            SelectedLesson.LessonUid);

        if (version != _targetsVersion)
            return;

        foreach (var item in items)
        {
            SharedTargets.Add(
                new ShareTargetUserWrapper(
                    _shareService,
                    OwnerUserId,
                    SelectedLesson.LessonUid,
                    item));
        }
    }

    [RelayCommand]
    private async Task Share()
    {
        if (SelectedLesson == null || string.IsNullOrWhiteSpace(TargetUserId))
            return;

        await _shareService.ShareAsync(
            SelectedLesson.LessonUid,
            OwnerUserId,
            TargetUserId);

        // These refreshes make the new share show in both the targets of the selected lesson and
        // the lessons shared to this friend.
        await RefreshTargetsAsync();
        await ReloadSharedLessonsAsync(reset: true);
    }

    partial void OnSelectedLessonChanged(LessonOption? oldValue, LessonOption? newValue)
    {
        // This is fire-and-forget, so any exception from the refresh goes unobserved. If the
        // lesson changes again quickly, only the latest refresh adds to SharedTargets.
        _ = RefreshTargetsAsync();
    }

    [RelayCommand]
    private Task ReloadSharedLessons()
        => ReloadSharedLessonsAsync(reset: true);

    [RelayCommand]
    private async Task LoadMoreSharedLessons()
    {
        // IsBusy keeps a second load-more from starting while one is in flight. The reset path
        // through ReloadSharedLessons does not check it.
        if (IsBusy)
            return;

        try
        {
            IsBusy = true;
            await ReloadSharedLessonsAsync(reset: false);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ReloadSharedLessonsAsync(bool reset)
    {
        if (reset)
        {
            _sharedPage = 1;
            _sharedHasMore = true;
            SharedLessonsForTarget.Clear();
        }

        // This also stops the call when the previous page was the last one.
        if (!_sharedHasMore || string.IsNullOrWhiteSpace(TargetUserId))
            return;

        var items = await _shareService.GetLessonsSharedToTargetAsync(
            OwnerUserId,
            TargetUserId,
            SharedLessonsKeyword,
            AppSettings.LangTarget,
            AppSettings.LangNative,
            _sharedPage,
            SharedPageSize);

        foreach (var item in items)
        {
            SharedLessonsForTarget.Add(new SharedLessonWrapper(
                _shareService,
                OwnerUserId,
                TargetUserId,
                item,
                () => ReloadSharedLessonsAsync(reset: true)));
        }

        // A full page of 30 means more may exist; 12 items ends paging. The page still advances
        // after a short page, but the flag blocks any use of it until a reset sets it back to 1.
        _sharedHasMore = items.Count == SharedPageSize;
        _sharedPage++;
    }
}
