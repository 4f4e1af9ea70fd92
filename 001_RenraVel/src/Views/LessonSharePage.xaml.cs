/*
 * Hands the navigation query's id to the bound view model, then starts a cancellable load each
 * time the page appears and cancels it when the page disappears.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class LessonSharePage : ContentPage, IQueryAttributable
{
    CancellationTokenSource? _cts;

    public LessonSharePage(LessonShareViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Without an id key, or with another binding context, SetLessonUid is not called.
        if (BindingContext is LessonShareViewModel vm
            && query.TryGetValue("id", out var raw))
        {
            vm.SetLessonUid(raw?.ToString());
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A fresh source is created on each appearance because OnDisappearing disposes and clears
        // the previous one.
        _cts = new CancellationTokenSource();
        if (BindingContext is LessonShareViewModel vm)
            await vm.LoadAsync(_cts.Token);
    }

    protected override void OnDisappearing()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        base.OnDisappearing();
    }
}
