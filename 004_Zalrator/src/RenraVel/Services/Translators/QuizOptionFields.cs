/*
 * Defines one constant string key for a quiz option's HTML content.
 */
namespace RenraVel.Services.Translators;

public static class QuizOptionFields
{
    public const string ContentHtml = "ContentHtml";
}
