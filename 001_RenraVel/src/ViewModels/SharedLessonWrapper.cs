/*
 * Wraps one shared-lesson row for display in a list and lets the user revoke that share. The
 * constructor copies the row's fields into observable properties and keeps the service, both user
 * IDs and a reload callback. The Unshare command uses the stored owner and target IDs with the
 * lesson UID, then hands control back to the list through the callback.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.ReadModels;
using RenraVel.Helpers;
using RenraVel.Services;

namespace RenraVel.ViewModels;

public partial class SharedLessonWrapper : ObservableObject
{
    private readonly ILessonShareLocalService _service;
    private readonly string _ownerUserId;
    private readonly string _targetUserId;
    /// <summary>
    /// Callback awaited after unsharing so whoever built this wrapper can refresh its list.
    /// </summary>
    private readonly Func<Task> _reload;
    /// <summary>
    /// With a blank NativeTitle this reads "(&lt;Visibility&gt;) - &lt;LessonTitle&gt;"; otherwise
    /// " · &lt;NativeTitle&gt;" is appended after the lesson title.
    /// </summary>
    public string Display => $"({Visibility.ToString()}) - {(string.IsNullOrWhiteSpace(NativeTitle) ? LessonTitle : $"{LessonTitle} · {NativeTitle}")}";
    [ObservableProperty] string lessonUid = "";
    [ObservableProperty] string lessonTitle = "";
    [ObservableProperty] string? nativeTitle;
    [ObservableProperty] VisibilityLevel visibility;
    [ObservableProperty] DateTime sharedAtUtc;

    public SharedLessonWrapper(
        ILessonShareLocalService service,
        string ownerUserId,
        string targetUserId,
        SharedLessonBrief row,
        Func<Task> reload)
    {
        _service = service;
        _ownerUserId = ownerUserId;
        _targetUserId = targetUserId;
        _reload = reload;

        LessonUid = row.LessonUid;
        LessonTitle = row.LessonTitle;
        NativeTitle = row.NativeTitle;
        Visibility = row.Visibility;
        SharedAtUtc = row.SharedAtUtc;
    }

    [RelayCommand]
    private async Task Unshare()
    {
        // Unsharing is awaited before the reload, so the refreshed list should no longer contain
        // this row.
        await _service.UnshareAsync(LessonUid, _ownerUserId, _targetUserId);
        await _reload();
    }
}
