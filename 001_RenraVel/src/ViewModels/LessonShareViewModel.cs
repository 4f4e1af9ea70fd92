/*
 * Backs a screen that edits who one lesson is shared with and how visible it is. LoadAsync merges
 * the accepted friend list from the friend client with the lesson's stored share targets into
 * FriendShares. SaveAsync turns the difference between each item's stored and pending flags into
 * share and unshare lists and writes them through the share service, while RemoveAsync does the
 * same for one friend at once. When the lesson is a course and SetForLessonsUnderCourse is on, the
 * same changes also go to the course's lessons. SetLessonUid must run first, since loading and
 * saving read LessonUid and Lesson.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Views;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace RenraVel.ViewModels;

public partial class PhraseWrapper : ObservableObject
{
    private readonly WordPhrase _phrase;

    [ObservableProperty]
    private string example;

    public PhraseWrapper(WordPhrase phrase, string example)
    {
        _phrase = phrase;
        Example = example;
    }

    public string PhraseId => _phrase.PhraseId;

    public string PhraseText => _phrase.PhraseText;

    public string Level => _phrase.Level;

    /// <summary>
    /// With a null phrase, Ex is empty and IsVisible is false, so the speaker mark shows only for a
    /// wrapped phrase.
    /// </summary>
    public string Ex => _phrase != null ? "🔊" : "";

    public bool IsVisible => _phrase != null;
}

public partial class FriendShareItem : ObservableObject
{
    [ObservableProperty]
    private string userId = "";
    
    [ObservableProperty]
    private string displayName = "";
    
    [ObservableProperty]
    private string email = "";
    
    [ObservableProperty]
    private string timeZoneId = "";

    /// <summary>
    /// The share state as stored at the last load or save; ShareCount counts this flag.
    /// </summary>
    [ObservableProperty]
    private bool isShared;
    
    /// <summary>
    /// The pending checkbox state; SaveAsync compares it with IsShared to decide what to send.
    /// </summary>
    [ObservableProperty]
    private bool currentIsShared;
    
    [ObservableProperty] 
    private DateTime? sharedAt;
}

public partial class LessonShareViewModel : ObservableObject
{
    private readonly ILessonShareLocalService _shareService;
    private readonly ILessonLocalService _lessonService;
    private readonly IFriendLinkApiClient _remote;
    private readonly IFriendApiClient _remoteFriend;

    [ObservableProperty]
    private LessonWrapper lesson;

    [ObservableProperty] private bool _isBusy;
    
    [ObservableProperty] 
    private bool setForLessonsUnderCourse = true;
    
    /// <summary>
    /// Set by the change hook whenever the course switch changes and cleared in SaveAsync; while
    /// set, Save re-sends every checked friend.
    /// </summary>
    private bool _setForLessonsUnderCourseChanged;

    [ObservableProperty]
    private VisibilityLevel selectedVisibility;

    [ObservableProperty] 
    private string lessonUid = "";

    [ObservableProperty] 
    private Microsoft.Maui.Graphics.Color visibilityColor = Colors.Yellow;
    
    [ObservableProperty] 
    private bool isAllSelected;
    
    public ObservableCollection<FriendShareItem> FriendShares { get; } = new();

    /// <summary>
    /// How many friends the lesson is shared with as stored (IsShared), not the pending checkboxes.
    /// </summary>
    public int ShareCount => FriendShares.Count(x => x.IsShared);

    public LessonShareViewModel(ILessonShareLocalService shareService,
        ILessonLocalService lessonService,
        IFriendLinkApiClient remote,
        IFriendApiClient remoteFriend)
    {
        _shareService = shareService;
        _lessonService = lessonService;
        _remote = remote;
        _remoteFriend = remoteFriend;
    }

    public async void SetLessonUid(string id)
    {
        LessonUid = id;
        // Loads the lesson in the native language and seeds the visibility picker from its stored
        // value.
        Lesson = await _lessonService.GetByUidAsync(LessonUid, AppSettings.LangNative);
        SelectedVisibility = Lesson.Visibility;
    }

    public async Task LoadAsync(CancellationToken ct = default)
    {
        FriendShares.Clear();

        // 1) 自分の全フレンド（了承済みのみ）
        var friends = await _remoteFriend.GetFriendListAsync(ct);

        // 2) 対象レッスンの現在の共有先
        var currentTargets = await _shareService.ListTargetsAsync(LessonUid, ct);
        // Maps target user id to share time; ToDictionary throws if two targets have the same
        // TargetUserId.
        var currentTargetIdSet = currentTargets.ToDictionary(x => x.TargetUserId, x => x.CreatedAt);

        // 3) 突き合わせして UI に反映
        foreach (var f in friends)
        {
            // Example: targets {A at t1} and friends A and B give A shared with SharedAt t1 and B
            // unshared. Targets that are not in the friend list get no row.
            var isShared = currentTargetIdSet.TryGetValue(f.FriendUserId, out var sharedAt);

            FriendShares.Add(new FriendShareItem
            {
                UserId = f.FriendUserId,
                DisplayName = f.FriendName,
                Email = f.FriendEmail,
                TimeZoneId = f.TimeZoneId,
                IsShared = isShared,
                CurrentIsShared = isShared,
                SharedAt = isShared ? sharedAt : null,
            });
        }
        // ShareCount is computed, so its change is raised by hand after the list is rebuilt.
        OnPropertyChanged(nameof(ShareCount));
    }

    partial void OnSetForLessonsUnderCourseChanged(bool value)
    {
        _setForLessonsUnderCourseChanged = true;
    }

    private async Task UpdateVisibilityByCourseUidAsync(string courseUid, VisibilityLevel newValue)
    {
        Task.Run(async () =>
        {
            var tagets = await _lessonService.GetListByCourseUidAsync(courseUid);
            foreach (var t in tagets)
            {
                _lessonService.UpdateVisibilityAsync(t.LessonUid, newValue);
            }
        });
    }

    partial void OnIsAllSelectedChanged(bool value)
    {
        // Only the pending flags change here; nothing is stored until Save.
        foreach (var a in FriendShares)
        {
            a.CurrentIsShared = value;
        }
    }
    
    [RelayCommand]
    public async Task SaveAsync(CancellationToken ct = default)
    {
        _lessonService.UpdateVisibilityAsync(LessonUid, SelectedVisibility);
        VisibilityColor = VisibilityColorHelper.GetColor(SelectedVisibility);

        // *Status*に変更がある対象だけが対象
        // A changed course option also re-sends every checked friend, so the course's lessons get
        // the shares already held here.
        var toShareUserIds = FriendShares.Where(x => x.CurrentIsShared == true && (_setForLessonsUnderCourseChanged || x.IsShared == false)).Select(x => x.UserId).ToList();
        var toUnshareUserIds = FriendShares.Where(x => x.CurrentIsShared == false && x.IsShared == true).Select(x => x.UserId).ToList();
        
        var userId = UserSession.Instance.UserId;
        
        // 共有先編集UIの場合
        _setForLessonsUnderCourseChanged = false;
        // With no share changes, the share service is not called, but the visibility above is
        // still saved.
        if (toShareUserIds.Count > 0 || toUnshareUserIds.Count > 0)
        {
            await _shareService.UpdateTargetsAsync(LessonUid, userId, toShareUserIds, toUnshareUserIds, ct);
            foreach (var a in FriendShares)
            {
                if (toShareUserIds.Contains(a.UserId))
                {
                    a.IsShared = true;
                    a.CurrentIsShared = true;
                    // SharedAt takes the local UTC clock, not a value returned by the service.
                    a.SharedAt = DateTime.UtcNow;
                }

                if (toUnshareUserIds.Contains(a.UserId))
                {
                    a.IsShared = false;
                    a.CurrentIsShared = false;
                    a.SharedAt = null;
                }
                
                if (Lesson.IsCourse && SetForLessonsUnderCourse)
                {
                    await UpdateTargetsByCourseUidAsync(userId, Lesson.LessonUid, toShareUserIds, toUnshareUserIds, ct);
                }
            }
        }
            
        // BookmarkやPublic/Privateのときは一括変更
        if (Lesson.IsCourse && SetForLessonsUnderCourse)
        {
            await UpdateVisibilityByCourseUidAsync(Lesson.LessonUid, SelectedVisibility);
        }

        OnPropertyChanged(nameof(ShareCount));
        await Shell.Current.DisplayAlertAsync("Info", "Save Complete", "OK");
    }

    /// <summary>
    /// Swipe "Remove" on a friend: stops sharing the lesson with that friend at once, without Save
    /// (and with the course's lessons too when the switch says so, as Save does).
    /// </summary>
    [RelayCommand]
    private async Task RemoveAsync(string userId, CancellationToken ct)
    {
        var item = FriendShares.FirstOrDefault(x => x.UserId == userId);
        // Ids not in the list, or friends not currently shared, are ignored, so a repeated swipe
        // does nothing.
        if (item is null || !item.IsShared)
            return;

        var me = UserSession.Instance.UserId;
        var unshare = new List<string> { userId };
        await _shareService.UpdateTargetsAsync(LessonUid, me, new List<string>(), unshare, ct);
        if (Lesson.IsCourse && SetForLessonsUnderCourse)
            await UpdateTargetsByCourseUidAsync(me, Lesson.LessonUid, new List<string>(), unshare, ct);

        // Both flags are cleared so that a later Save does not count this friend as a change.
        item.IsShared = false;
        item.CurrentIsShared = false;
        item.SharedAt = null;
        OnPropertyChanged(nameof(ShareCount));
    }

    private async Task UpdateTargetsByCourseUidAsync(string userId, string courseUid, List<string> toShareUserIds, List<string> toUnshareUserIds, CancellationToken ct = default)
    {
        // Skips fetching the course's lessons when there is nothing to share or unshare.
        if(toShareUserIds.Count == 0 && toUnshareUserIds.Count == 0)
            return;
        
        Task.Run(async () =>
        {
            var targets = await _lessonService.GetListByCourseUidAsync(courseUid);
            foreach (var t in targets)
            {
                await _shareService.UpdateTargetsAsync(t.LessonUid, userId, toShareUserIds, toUnshareUserIds, ct);    
            }            
        });
    }
}
