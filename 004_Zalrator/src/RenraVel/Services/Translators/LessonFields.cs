/*
 * Defines one constant string key for a lesson's title.
 */
namespace RenraVel.Services.Translators;

public static class LessonFields
{
    /// <summary>
    /// The stored value is "LessonTitle", not the member name Title.
    /// </summary>
    public const string Title = "LessonTitle";
}
