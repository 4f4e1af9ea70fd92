/*
 * Shows a flashcard quiz bound to a view model that comes from the constructor or a navigation
 * query, and stops that view model's timer when the user leaves, whether by the device back key or
 * any other departure.
 */
using Zalrator.Application.Services;
using RenraVel.ViewModels;

namespace RenraVel.Views;

[QueryProperty(nameof(ViewModel), "ViewModel")]
public partial class FlashcardQuizPage : ContentPage
{
    private FlashcardQuizViewModel? _vm;

    public FlashcardQuizPage(FlashcardQuizViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }

    /// <summary>
    /// A view model passed by navigation query replaces both BindingContext and _vm.
    /// </summary>
    public FlashcardQuizViewModel ViewModel
    {
        set
        {
            BindingContext = value;
            _vm = value;
        }
    }

    // 端末バックキー
    protected override bool OnBackButtonPressed()
    {
        // The call is not awaited, so the timer stop and the route change run after this method
        // has returned.
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            (BindingContext as FlashcardQuizViewModel)?.StopTimer();
            await Shell.Current.GoToAsync("///LearningItemPage");
        });
        // Returning true cancels the default back navigation, so only the absolute
        // LearningItemPage route above is taken.
        return true;
    }

    // ページ離脱
    protected override void OnDisappearing()
    {
        // This also runs after the back key path.
        _vm?.StopTimer();
        base.OnDisappearing();
    }
}
