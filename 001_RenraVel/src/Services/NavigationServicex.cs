/*
 * Moves the shell to the mylibrary route, passing the lesson uid as a query parameter.
 */
using Zalrator.Application.Services;

namespace RenraVel.Services;
public class NavigationServicex : INavigationService
{
    public async Task GoToLessonPageAsync(string lessonUid)
    {
        // Ensure we are at the root of the TabBar, then go to LessonPage (the shell's "mylibrary")
        await Microsoft.Maui.Controls.Shell.Current.GoToAsync($"//mylibrary?lessonUid={lessonUid}");
    }
}
