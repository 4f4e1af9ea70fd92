/*
 * Payload shapes for syncing saved dictionary senses. Each upsert item describes one word sense
 * and its example pairs. The response returns a list of keys and a sync timestamp.
 */
namespace Zalrator.Contracts.Shared;

public sealed class SavedSenseUpsertDto {
	/// <summary>
	/// Strings default to empty rather than null when a field is omitted.
	/// </summary>
	public string LangTarget { get; init; } = "";
	public string LangNative { get; init; } = "";
	public string LessonUid { get; init; } = "";
	public string SentenceLessonItemUid { get; init; } = "";

	public string LexemeKey { get; init; } = "";

	public string Surface { get; init; } = "";
	public string Lemma { get; init; } = "";

	public int SenseIndex { get; init; }
	public string SenseKey { get; init; } = "";

	public string PartOfSpeech { get; init; } = "";

	public string Meaning { get; init; } = "";
	public string Definition { get; init; } = "";
	/// <summary>
	/// Examples starts as an empty list, so callers can add to it without a null check.
	/// </summary>
	public List<DictionaryExampleDto> Examples { get; init; } = new();
	/// <summary>
	/// Provider is "Azure" unless set otherwise.
	/// </summary>
	public string Provider { get; init; } = "Azure";
}

public sealed class DictionaryExampleDto {
	public string Source { get; init; } = "";
	public string Translation { get; init; } = "";
}

public sealed class UpsertSavedSensesResponse {
	public List<string> Keys { get; init; } = new();
	/// <summary>
	/// SyncedAt is DateTime.MinValue when never assigned.
	/// </summary>
	public DateTime SyncedAt { get; init; }
}
