/*
 * Carries a source text, its normalized form and lemma, with a list of candidate translations,
 * each having normalized and display forms, a confidence and a tag.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;
public sealed class AzureDictionaryLookupResult
{
    public string SourceText { get; set; } = "";
    public string NormalizedSource { get; set; } = "";
    public List<AzureDictionaryTranslation> Translations { get; set; } = new();
    public string Lemma { get; set; } = "";
}

public sealed class AzureDictionaryTranslation
{
    public string NormalizedTarget { get; set; } = "";
    public string DisplayTarget { get; set; } = "";
    public double Confidence { get; set; }
    public string PosTag { get; set; } = "";
}
