/*
 * Defines one constant string key for a word's sentence.
 */
namespace RenraVel.Services.Translators;

public static class WordSentenceFields
{
    public const string Sentence = "Sentence";
}
