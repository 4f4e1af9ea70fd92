namespace RenraVel.Services
{
    /// <summary>
    /// Provides helper methods to navigate to specific pages in a MAUI app using Shell routes.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigates to the lesson page for the specified lesson.
        /// </summary>
        /// <param name="lessonUid">The unique identifier of the lesson to open.</param>
        /// <returns>A task that completes once navigation is initiated.</returns>
        Task GoToLessonPageAsync(string lessonUid);
    }
}
