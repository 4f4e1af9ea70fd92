/*
 * Defines constant string keys for a quiz question's stem, explanation and difficulty.
 */
namespace RenraVel.Services.Translators;

public static class QuizQuestionFields
{
    public const string StemHtml = "StemHtml";
    public const string ExplanationHtml = "ExplanationHtml";
    public const string Difficulty = "Difficulty";
}
