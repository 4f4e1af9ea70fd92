/*
 * Carries a source and target language pair with optional id collections and two inclusion flags,
 * as one record value.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Translators;

namespace RenraVel.Services.Translations
{
    /// <summary>
    /// A caller giving only the two languages gets null for all seven id collections and false for
    /// both flags.
    /// </summary>
    public record PrewarmScope(
        string SourceLang,
        string TransLang,
        IEnumerable<string>? WordIds = null,
        IEnumerable<string>? PhraseIds = null,
        IEnumerable<string>? SentenceIds = null,
        IEnumerable<string>? LessonUids = null,
        IEnumerable<string>? LessonItemUids = null,
        IEnumerable<string>? GrammarTopicIds = null,
        IEnumerable<string>? GrammarUnitIds = null,
        bool IncludeRoles = false,
        bool IncludeCategories = false);
}
