using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Translators;

/// <summary>
/// Gets cached translations or translates missing ones for a lesson.
/// </summary>
public interface IAITranslatorService
{
    Task<IDictionary<TranslationRequest, string>> GetOrTranslateBatchAsync(string lessonUid, IEnumerable<TranslationRequest> reqs, CancellationToken ct = default);
    /// <summary>
    /// Results are keyed by lesson, item, scope and both languages.
    /// </summary>
    Task<Dictionary<(string lessonUid, string itemUid, string scope, string sourceLang, string transLang), string>> GetOrTranslateBatchByKeyAsync(string lessonUid, IEnumerable<TranslationRequest> reqs, CancellationToken ct = default);
    /// <summary>
    /// Returns null when no translation is available for the request.
    /// </summary>
    Task<string?> TryGetAsync(TranslationRequest req, CancellationToken ct = default);
    Task<int> EnsureScopeAsync(string transLang, TranslationScope scope, CancellationToken ct = default);
}
