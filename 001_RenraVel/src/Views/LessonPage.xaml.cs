/*
 * Displays a lesson through the injected view model: after navigation, if a user is logged in, the
 * first segment of the Shell route is taken as the lesson id and loaded, and every size allocation
 * is forwarded to the view model.
 */
using RenraVel.Models;
using RenraVel.ViewModels;
using System;
using System.Linq;

namespace RenraVel.Views;

public partial class LessonPage : ContentPage
{
    public LessonPage(LessonViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // With no logged-in session nothing is loaded, so the view model keeps whatever state it
        // already had.
        if (!UserSession.Instance.IsLoggedIn)
            return;

        LoadAsync();
    }

    async void LoadAsync()
    {
        if (BindingContext is LessonViewModel vm)
        {
            // For a route such as "/abc/def", trimming and splitting gives ["abc", "def"], so the
            // id is "abc"; an empty route yields an empty id.
            var segments = Shell.Current.CurrentState.Location.OriginalString
              .Trim('/')
              .Split('/');
            var id = segments.FirstOrDefault();
            await vm.LoadAsync(id, null);
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (BindingContext is LessonViewModel vm)
        {
            // The view model receives the width and height from each size allocation.
            vm.UpdateSpan(width, height);
        }
    }

    private void SetLocalizedText()
    {
    }
}
