namespace Zalrator.Contracts.Shared;

/// <summary>
/// Returned by LemmaService after running the preprocessor.
/// Contains both the original input and the normalized lemma for logging.
/// </summary>
public class LemmaResult
{
    /// <summary>Original input string exactly as received.</summary>
    public required string Input { get; init; }

    /// <summary>
    /// Normalized lemma — preprocessor output, lowercased, trimmed,
    /// punctuation stripped. This is what gets stored in Word.Wordlemma.
    /// </summary>
    public required string Lemma { get; init; }

    /// <summary>Raw POS string as returned by the preprocessor.</summary>
    public string? Pos { get; init; }

    /// <summary>True if the preprocessor detected a multi-word expression.</summary>
    public bool IsMultiWord { get; init; }
}
