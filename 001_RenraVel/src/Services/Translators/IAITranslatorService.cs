using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Translators;

/// <summary>
/// Gets cached translations or translates missing ones for a lesson.
/// </summary>
public interface IAITranslatorService
{
    Task<IDictionary<TranslationRequest, string>> GetOrTranslateBatchAsync(string lessonUid, IEnumerable<TranslationRequest> reqs, CancellationToken ct = default);
    /// <summary>
    /// Results are keyed by source table, source uid, source field, target language and source key.
    /// </summary>
    Task<Dictionary<(string sourceTable, string sourceUid, string sourceField, string transLang, string? sourceKey), string>> GetOrTranslateBatchByKeyAsync(string lessonUid, IEnumerable<TranslationRequest> reqs, CancellationToken ct = default);
    /// <summary>
    /// Returns null when no translation is available for the request.
    /// </summary>
    Task<string?> TryGetAsync(TranslationRequest req, CancellationToken ct = default);
    Task<int> EnsureScopeAsync(string transLang, TranslationScope scope, CancellationToken ct = default);
}
