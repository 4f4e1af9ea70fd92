/*
 * Abstraction over a translation backend named by Vendor and Model that translates one text or an
 * ordered batch for a lesson, with flags to bypass the cache or force OpenAI.
 */
namespace RenraVel.Services.Translators;

public interface ITranslatorProvider
{
    string Vendor { get; }
    string Model { get; }

    Task<string> TranslateAsync(
        string lessonUid,
        string text,
        string transLang,
        string sourceLang, bool ignoreCache = false,
        bool forceOpenAi = false,
        CancellationToken ct = default
    );

    Task<IReadOnlyList<string>> TranslateBatchAsync(
        string lessonUid,
        IReadOnlyList<string> texts,
        string transLang,
        string sourceLang,
        bool ignoreCache = false,
        bool forceOpenAi = false,
        CancellationToken ct = default
    );
}
