using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote;

/// <summary>
/// Pronunciation scoring.
/// </summary>
public interface IPronunciationApiClient
{
    /// <summary>
    /// WAV 파일을 업로드해 발음 채점. (서버의 /api/Pronunciation/assess?lessonUid=...&language=...)
    /// </summary>
    Task<PronunciationAssessResultDto> AssessAsync(
        string lessonUid, string wavPath, string language, string referenceText, CancellationToken ct);
}
