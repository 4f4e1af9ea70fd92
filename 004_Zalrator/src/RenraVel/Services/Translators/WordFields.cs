/*
 * Defines constant string keys for a word's text, definition and example.
 */
namespace RenraVel.Services.Translators;

public static class WordFields
{
    /// <summary>
    /// The stored value is "Lemma", not the member name Text.
    /// </summary>
    public const string Text = "Lemma";
    public const string Definition = "Definition";
    public const string Example = "Example";
}
