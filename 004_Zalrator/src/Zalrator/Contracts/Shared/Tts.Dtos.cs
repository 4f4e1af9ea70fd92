/*
 * Request and response shapes for speech synthesis; any field a caller leaves out takes its
 * default.
 */
namespace Zalrator.Contracts.Shared;

public class SynthesizeReq {
	/// <summary>
	/// Defaults are language "en", provider "google", format "mp3" and speed 100, while Text and
	/// Voice start empty.
	/// </summary>
	public string LangTarget { get; set; } = "en";
	public string Text { get; set; } = string.Empty;
	public string Voice { get; set; } = string.Empty;
	public string Model { get; set; } = "Neural2";
	public bool ByCache { get; set; } = false;
	public bool RequirePhoneme { get; set; } = false;
	public bool IsSsml { get; set; } = false;
	public string Provider { get; set; } = "google";
	public int Speed { get; set; } = 100;
	public string Format { get; set; } = "mp3";
	public string? LessonUid { get; set; }
}

public class TtsResponse {
	public string Url { get; init; } = "";
	/// <summary>
	/// AuUsed and CreditsDeducted are decimal values that stay zero unless set.
	/// </summary>
	public decimal AuUsed { get; init; }
	public decimal CreditsDeducted { get; init; }
	/// <summary>
	/// Response properties are init-only and cannot change after construction; Cached starts false.
	/// </summary>
	public bool Cached { get; init; } = false;
	public string CacheKey { get; init; } = "";
	public string Provider { get; init; } = "";
	public string Model { get; init; } = "";
}
