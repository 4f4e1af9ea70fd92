/*
 * Data shapes for a dictionary entry, where one lemma holds a list of senses and each sense holds
 * example sentences with an optional translation.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

public sealed class AzureDictionaryEntryResult
{
    public string Lemma { get; set; } = "";
    public List<AzureDictionarySense> Senses { get; set; } = new();
}

public sealed class AzureDictionarySense
{
    public string PartOfSpeech { get; set; } = "";
    public string Definition { get; set; } = "";
    public string Meaning { get; set; } = "";
    /// <summary>
    /// Null means no confidence value was set, while the string and list fields default to empty
    /// instead of null.
    /// </summary>
    public double? Confidence { get; set; }
    public List<AzureDictionaryExample> Examples { get; set; } = new();
}

public sealed class AzureDictionaryExample
{
    public string Source { get; set; } = "";
    public string? Translation { get; set; }
}
