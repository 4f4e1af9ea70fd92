/*
 * Holds a lesson repository passed in through the constructor, plus a bindable selected lesson.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly ILessonRepository _lessonRepo;

    /// <summary>
    /// The toolkit generates a public SelectedLesson property from this field that raises change
    /// notifications.
    /// </summary>
    [ObservableProperty]
    private Lesson selectedLesson;

    public MainViewModel(ILessonRepository lessonRepo)
    {
        _lessonRepo = lessonRepo;
    }

    private async void LoadLessonsAsync()
    {
    }
}
