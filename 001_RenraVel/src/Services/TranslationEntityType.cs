namespace RenraVel.Services;

/// <summary>
/// Names of the source tables that translations are keyed by (Translation.SourceTable).
/// </summary>
public static class TranslationEntityType
{
    public const string LessonItem = "LessonItem";
}
