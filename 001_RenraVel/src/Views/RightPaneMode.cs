/*
 * Lists the four content modes that ITabletHost's right pane can show.
 */
namespace RenraVel.Views;

public enum RightPaneMode
{
    LessonItems,
    Reading,
    Flashcard,
    Video
}
