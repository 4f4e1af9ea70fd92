/*
 * Defines one constant string key for a word phrase's text.
 */
namespace RenraVel.Services.Translators;

public static class WordPhraseFields
{
    public const string PhraseText = "PhraseText";
}
