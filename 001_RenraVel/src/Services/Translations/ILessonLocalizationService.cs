namespace RenraVel.Services.Translations;

/// <summary>
/// Service for localizing lesson titles and items to the user's preferred transliteration.
/// </summary>
public interface ILessonLocalizationService
{
    /// <summary>
    /// Retrieves lessons with localized display titles and source language indicators.
    /// </summary>
    /// <param name="lessonUids">The unique identifiers of lessons to retrieve.</param>
    /// <param name="sourceLang">The native language (user's native).</param>
    /// <param name="transLang">The target language (transliteration target).</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    /// <returns>A list of localized lesson DTOs.</returns>
    Task<IReadOnlyList<LocalizedLessonDto>> GetLessonsLocalizedAsync(IEnumerable<string> lessonUids, string sourceLang, string transLang, CancellationToken ct = default);

    /// <summary>
    /// Retrieves lesson items with localized display text and source language indicators.
    /// </summary>
    /// <param name="itemUids">The unique identifiers of lesson items to retrieve.</param>
    /// <param name="sourceLang">The native language (user's native).</param>
    /// <param name="transLang">The target language (transliteration target).</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    /// <returns>A list of localized lesson item DTOs.</returns>
    Task<IReadOnlyList<LocalizedLessonItemDto>> GetLessonItemsLocalizedAsync(IEnumerable<string> itemUids, string sourceLang, string transLang, CancellationToken ct = default);
}
