/*
 * Token types with start and end offsets: SegmentToken is one piece of text, and SegmentSelection
 * is a span plus the tokens inside it.
 */
namespace Zalrator.Contracts.Shared;

/// <summary>
/// Only Text, Start and End are required; Kind defaults to Word and the rest to null.
/// </summary>
public sealed record SegmentToken(
	string Text,
	int Start,
	int End,

	SegmentTokenKind Kind = SegmentTokenKind.Word,
	string? Lemma = null,
	string? DictionaryForm = null,
	string? Reading = null,
	string? Romanization = null,
	string? Pos = null,
	string? PosDetail = null,
	string? LexemeKey = null
);

public sealed record SegmentSelection(
	string Text,
	int Start,
	int End,
	IReadOnlyList<SegmentToken> TokensInside
);

/// <summary>
/// Init-only defaults: punctuation flag off, apostrophe and hyphen flags on, radius 2, n-gram limit
/// 3.
/// </summary>
public sealed class SegmentOptions {
	public bool KeepPunctuationTokens { get; init; } = false;
	public bool KeepApostropheInside { get; init; } = true;
	public bool TreatHyphenAsWordChar { get; init; } = true;
	public int NearestSearchRadius { get; init; } = 2;
	public int MaxNgramForPhraseProbe { get; init; } = 3;
}
