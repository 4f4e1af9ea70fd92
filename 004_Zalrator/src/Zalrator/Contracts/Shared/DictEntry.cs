/*
 * A dictionary entry holds a list of senses, and each sense holds two lists of examples. All three
 * are mutable classes with property defaults. The Empty factory builds an entry from optional
 * strings, and any string not passed becomes "".
 */
namespace Zalrator.Contracts.Shared;

public sealed class DictEntry
{
    public string Provider { get; init; } = "Azure";
    /// <summary>
    /// A null! default leaves this property null on a plain new DictEntry, even though its type is
    /// non-nullable. The same holds for LangNative, LexemeId and Ipa.
    /// </summary>
    public string LangTarget { get; set; } = null!;
    public string LangNative { get; set; } = null!;
    public string LexemeKey { get; set; } = "";
    public string LexemeId { get; set; } = null!;
    public string Surface { get; set; } = "";
    public string Lemma { get; set; } = "";
    public string Looking { get; set; } = "";
    public string Ipa { get; set; } = null!;
    public List<DictionarySense> Senses { get; init; } = [];
    /// <summary>
    /// The timestamp is taken in UTC when the object is built and cannot be reassigned after
    /// initialization.
    /// </summary>
    public DateTimeOffset CachedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Ipa is not assigned here, so it stays null, while every other null! property gets the passed
    /// value or "".
    /// </summary>
    public static DictEntry Empty(
        string langTarget = "",
        string langNative = "",
        string lexemeId = "",
        string lexemeKey = "",
        string displaySurface = "",
        string lemma = "")
    {
        return new DictEntry
        {
            LangTarget = langTarget,
            LangNative = langNative,
            LexemeKey = lexemeKey,
            LexemeId = lexemeId,
            Surface = displaySurface,
            Lemma = lemma,
            Senses = []
        };
    }

}

public sealed class DictionarySense
{
    public string PartOfSpeech { get; set; } = "";
    public string Meaning { get; set; } = "";
    public string Definition { get; set; } = "";
    public string? SenseKey { get; set; }
    public int SenseIndex { get; set; }
    public double? Confidence { get; set; }
    /// <summary>
    /// Init-only stops the list from being replaced later, but items can still be added or removed.
    /// ExampleFulls can be replaced at any time.
    /// </summary>
    public List<DictionaryExample> Examples { get; init; } = [];
    public List<DictionaryExample> ExampleFulls { get; set; } = [];
}

public sealed class DictionaryExample
{
    public string Source { get; set; } = "";
    public string Translation { get; set; } = "";
}
