/*
 * Loads a course's lessons into the injected LessonViewModel when Shell passes a CourseUid, then
 * navigates to LessonItemPage with whichever lesson the user picks. The view model is the binding
 * context, so loading and display both go through it.
 */
using APES.MAUI;
using CommunityToolkit.Maui.Converters;
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;
using Plugin.Maui.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVel.Resources.Strings;

namespace RenraVel.Views;
public partial class LessonListPage : ContentPage, IQueryAttributable
{
    public LessonListPage(LessonViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (BindingContext is LessonViewModel vm)
        {
            // Without a CourseUid key nothing is loaded; a null value is passed on as a null uid.
            if (!query.TryGetValue("CourseUid", out var uidObj))
                return;
            LoadAsync(uidObj?.ToString());
        }
    }

    private async void LoadAsync(string? courseUid = null)
    {
        if (BindingContext is LessonViewModel vm)
        {
            // The first route segment is used: "//lessons/abc" trims to "lessons/abc" and yields
            // "lessons".
            string myVersion = Shell.Current.CurrentState.Location.OriginalString.Trim('/').Split('/').FirstOrDefault()?? "";
            await vm.LoadAsync(myVersion, courseUid);
        }
    }

    private async void OnLessonSelected(object sender, SelectionChangedEventArgs e)
    {
        // Only a LessonWrapper selection triggers navigation.
        if (e.CurrentSelection.FirstOrDefault() is LessonWrapper lesson)
        {

            // Hands over the LessonWrapper under the "CurrentLesson" key, the page's query property.
            await Shell.Current.GoToAsync($"/LessonItemPage",
                new Dictionary<string, object> { { "CurrentLesson", lesson } });
        }
    }
}
