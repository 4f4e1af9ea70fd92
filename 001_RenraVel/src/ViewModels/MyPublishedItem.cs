/*
 * Wraps one published-lesson summary for display and lets the user change its visibility. Load
 * copies the summary's fields and sets SelectedVisibility last. Setting SelectedVisibility runs
 * the generated change hook, which recolours the item. The hook also sends the new level to the
 * lesson service, but only when the previous selection was neither None nor equal to the new one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.ReadModels;
using RenraVel.Helpers;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using Microsoft.Maui.Graphics;

namespace RenraVel.ViewModels;

public partial class MyPublishedItem : ObservableObject
{
    [ObservableProperty] VisibilityLevel visibility;
    [ObservableProperty] int shareCount;
    [ObservableProperty] DateTime updatedAt;
    [ObservableProperty] bool isPrivate;
    [ObservableProperty] bool isInviteOnly;
    [ObservableProperty] bool isPublic;

    [ObservableProperty]
    VisibilityLevel selectedVisibility;

    private readonly ILessonLocalService _lessonService;

    /// <summary>
    /// Computed from the backing field on each read rather than stored.
    /// </summary>
    public string UpdatedAgo => Common.Ago(updatedAt);

    [ObservableProperty] string lessonUid = "";
    [ObservableProperty] string lessonTitle = "";
    [ObservableProperty] string nativeTitle = "";
    [ObservableProperty] string langPair = "";
    [ObservableProperty] Color visibilityColor = Colors.Yellow;

    public MyPublishedItem(ILessonLocalService lessonService)
    {
        _lessonService=lessonService;
    }

    public void Load(MyPublishedSummary dto)
    {
        _loading = true;

        LessonUid = dto.LessonUid;
        LessonTitle = dto.LessonTitle;
        NativeTitle = dto.NativeTitle;
        // Joins the two language codes with an arrow, so "en" and "ja" give "en→ja".
        LangPair = dto.LangTarget + "→" + dto.LangNative;
        Visibility = dto.Visibility;
        UpdatedAt = dto.UpdatedAt;
        ShareCount = dto.ShareCount;
        VisibilityColor = GetColor(dto.Visibility);
        Visibility = dto.Visibility;

        // Assigned after LessonUid so that, if the hook sends an update, it already has this
        // item's uid.
        SelectedVisibility = dto.Visibility;
    }

    private static Color GetColor(VisibilityLevel visibility)
    {
        // Any value outside the three named levels, including None, maps to gray.
        return visibility switch
        {
            VisibilityLevel.Private => Colors.Red,
            VisibilityLevel.InviteOnly => Colors.Yellow,
            VisibilityLevel.Public => Colors.Green,
            _ => Colors.Gray
        };
    }

   private bool _loading;

    partial void OnSelectedVisibilityChanged(VisibilityLevel oldValue, VisibilityLevel newValue)
    {
       
        // For example, a change from Private to Public sends Public for this uid, while a change
        // from None, or a repeat of the same level, only recolours.
        if (oldValue !=VisibilityLevel.None && oldValue!=newValue)
        {
            // The call is started without awaiting, so the colour below changes before the update
            // finishes.
            _ = _lessonService.UpdateVisibilityAsync( LessonUid, newValue);
        }
            

        VisibilityColor = GetColor(newValue);
    }
}
