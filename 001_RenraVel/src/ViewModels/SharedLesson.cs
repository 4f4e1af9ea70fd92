/*
 * Holds one shared lesson's uid, titles and share time as observable properties for binding.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.ViewModels;

public partial class SharedLesson : ObservableObject
{
    [ObservableProperty] private string lessonUid = "";
    [ObservableProperty] private string lessonTitle = string.Empty;
    [ObservableProperty] private string nativeTitle = string.Empty;
    [ObservableProperty] private DateTime sharedAt;
}
