/*
 * Defines constant string keys for a grammar example's snippet and note.
 */
namespace RenraVel.Services.Translators;

public static class GrammarExampleFields
{
    public const string Snippet = "Snippet";
    public const string Note = "Note";
}
