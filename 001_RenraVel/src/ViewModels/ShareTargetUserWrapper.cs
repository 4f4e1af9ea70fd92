/*
 * Wraps one person a lesson is shared with, copying the id, name and email from a
 * ShareTargetBrief. It keeps the service, owner and lesson it needs so its Unshare command can
 * remove that one share.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using RenraVel.Services;

namespace RenraVel.ViewModels;

public partial class ShareTargetUserWrapper : ObservableObject
{
    private readonly ILessonShareLocalService _service;
    private readonly string _ownerUserId;
    private readonly string _lessonUid;

    [ObservableProperty]
    private string userId = string.Empty;

    [ObservableProperty]
    private string displayName = string.Empty;

    [ObservableProperty]
    private string email;

    public ShareTargetUserWrapper(
        ILessonShareLocalService service,
        string ownerUserId,
        string lessonUid,
        ShareTargetBrief brief)
    {
        _service = service;
        _ownerUserId = ownerUserId;
        _lessonUid = lessonUid;

        UserId = brief.TargetUserId;
        displayName = brief.DisplayName;
        Email = brief.Email;
    }

    [RelayCommand]
    private async Task Unshare()
    {
        // This removes only the share record. Nothing here takes this wrapper out of any list that
        // shows it.
        await _service.UnshareAsync(_lessonUid, _ownerUserId, UserId);
    }
}
