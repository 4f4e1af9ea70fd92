/*
 * Hosts a YTPlayerView as the page's only content and forwards video changes and the page's appear
 * and disappear events to it.
 */
using CommunityToolkit.Maui.Media;
using CommunityToolkit.Maui.Views;
using RenraVel.Converters;
using RenraVel.Services.Remote;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class YTPlayerPage : ContentPage
{
    public YTPlayerView PlayerView { get; }

    public YTPlayerPage(LessonItemViewModel vm, ILexemeGradeApiClient lexemeGradeApi)
    {
        InitializeComponent();
        BindingContext = vm;

        // The view model passed to the player view is the same one set as this page's binding
        // context.
        PlayerView = new YTPlayerView(vm, lexemeGradeApi);
        Content = PlayerView;
    }

    public Task UpdateVideoAsync(LessonWrapper lesson)
    {
        return PlayerView.UpdateVideoAsync(lesson);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await PlayerView.OnHostAppearingAsync();
    }

    protected override async void OnDisappearing()
    {
        // Not awaited, so the base handler runs without waiting for the player view to finish.
        _ = PlayerView.OnHostDisappearingAsync();
        base.OnDisappearing();
    }
}
