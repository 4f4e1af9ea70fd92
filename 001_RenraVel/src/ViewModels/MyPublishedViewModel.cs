/*
 * Lists the signed-in user's published lessons and navigates from them. LoadItemsAsync asks the
 * share service for summaries matching the keyword, the language pair currently in AppSettings and
 * a visibility level. It turns each summary into a fresh MyPublishedItem from the factory. IsBusy
 * stops a load from starting while another is running. OpenAsync goes to the lesson page and
 * ManageShareAsync goes to the share page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Options;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using Microsoft.Maui.Graphics;

namespace RenraVel.ViewModels;

public partial class MyPublishedViewModel : ObservableObject
{
    private readonly ILessonShareLocalService _shareService;
    private readonly ILessonLocalService _lessonService;

    [ObservableProperty]
    string fontSize = "All";

    public List<string> FontSizeOptions { get; } = ["All","Private","InvitOnly","Public"];

    public ObservableCollection<MyPublishedItem> Items { get; } = [];

    [ObservableProperty]
    List<SettingOption> visibilityOptions =
        EnumOptions.ToSettingOptions<VisibilityLevel>(t=>t.ToDisplayName(AppSettings.AppLanguage));
    [ObservableProperty]
    SettingOption selectedLessonVisibilityOption;

    [ObservableProperty]
    string keyword;

    /// <summary>
    /// Captures the setting once at construction; the load reads AppSettings.LangTarget directly
    /// instead.
    /// </summary>
    [ObservableProperty] string langTarget = AppSettings.LangTarget;
    [ObservableProperty] bool isBusy;
    private readonly Func<MyPublishedItem> _itemFactory;

    public MyPublishedViewModel(
        Func<MyPublishedItem> itemFactory,
        ILessonShareLocalService shareService,
        ILessonLocalService lessonService)
    {
        _itemFactory = itemFactory;
        _shareService = shareService;
        _lessonService = lessonService;

        // Starts on the first option built from VisibilityLevel; First throws if that list is
        // empty.
        SelectedLessonVisibilityOption = VisibilityOptions.First();
    }

    [RelayCommand]
    public async Task LoadAsync(CancellationToken ct = default)
    {
         LoadItemsAsync(VisibilityLevel.None, ct);
    }

    

    public async Task LoadItemsAsync(VisibilityLevel visibility, CancellationToken ct = default)
    {
    
        // A call made while a load is running returns at once without reloading; the finally block
        // always clears the flag.
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            // Clearing comes before the query, so the list stays empty while waiting and also when
            // the query throws.
            Items.Clear();
            // The ! only silences the compiler, so a null UserId would still be passed on.
            var userId = UserSession.Instance.UserId!;
            var list = await _shareService
                .ListMyPublishedSummaryAsync(userId, keyword: Keyword, langTarget: AppSettings.LangTarget,
                                             langNative: AppSettings.LangNative, visibility, ct);

            foreach (var d in list)
            {
                // Each summary gets its own item instance, and each instance carries its own
                // lesson service.
                var vm = _itemFactory();
                // This colour is replaced inside Load, which sets VisibilityColor from the
                // summary's visibility.
                vm.VisibilityColor = Colors.Red;
                vm.Load(d);
                Items.Add(vm);
            }

        }
        catch (Exception ex)
        {
            // The exception is discarded, so Items keeps any entries added before the failure.
            _ = ex.Message;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    public async Task OpenAsync(string lessonUid)
    {
        // The lesson is looked up with the user's native language.
        var lesson = await _lessonService.GetByUidAsync(lessonUid, AppSettings.LangNative);
        // Courses (containers of lessons) are not opened through this page, and unknown uids are
        // ignored without any message.
        if (lesson is null || lesson.LessonType == LessonType.Course)
            return;

        // LessonItemPage takes the lesson as a LessonWrapper under "CurrentLesson", as the
        // lesson list passes it.
        await Shell.Current.GoToAsync(
            "/LessonItemPage",
            true,
            new Dictionary<string, object> { ["CurrentLesson"] = lesson });

    }

    [RelayCommand]
    public async Task ManageShareAsync(string lessonUid)
    {
        var lesson = await _lessonService.GetLessonByUidAsync(lessonUid, AppSettings.LangNative);
        // The lesson uid reaches the share page as the id query parameter.
        await Shell.Current.GoToAsync($"LessonSharePage?id={lessonUid}");
    }
}
