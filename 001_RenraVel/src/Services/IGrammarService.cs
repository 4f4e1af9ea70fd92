using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Versioned grammar-group storage per lesson, plus lookups by lesson, language and id.
    /// </summary>
    public interface IGrammarService
    {
        /// <summary>Append a new version for the lesson.</summary>
        Task<int> SaveNewVersionAsync(
            string lessonUid,
            string baseLang,
            string langNative,
            string model,
            GrammarGroupsResult result,
            CancellationToken ct = default);

        /// <summary>Hard-delete a specific version for a lesson, including examples.</summary>
        Task DeleteVersionAsync(string lessonUid, int version, CancellationToken ct = default);

        /// <summary>
        /// Get all GrammarGroup rows that belong to the target lesson’s Examples.
        /// If version is null, uses the max version for that lesson.
        /// </summary>
        Task<List<GrammarGroupRow>> GetGroupsWithExamplesAsync(
            string lessonUid,
            int? version = null,
            CancellationToken ct = default);

        /// <summary>
        /// Takes the group ids packed into a single string; the overload below takes them as a
        /// sequence.
        /// </summary>
        Task<string> GetHTMLByGroupIdsAsync(
            string grammarGroupIds,
            string langNative,
            CancellationToken ct = default);

        /// <summary>
        /// Renders the groups as HTML in langNative.
        /// </summary>
        Task<string> GetHTMLByGroupIdsAsync(
               IEnumerable<string> groupIds,
               string langNative,
               CancellationToken ct = default);


        /// <summary>
        /// Returns distinct GrammarGroup IDs that are attached to any example of the given lesson(s).
        /// </summary>
        Task<List<string>> GetGroupIdsByLessonsAsync(
            IEnumerable<string> lessonUids,
            CancellationToken ct = default);


        /// <summary>
        /// Gets all grammar-group RECORDS (id, title, summary, html) for a source_lang.
        /// </summary>
        Task<List<(string Id, string Title, string Summary, string Html)>>
            GetGroupsByLangAsync(string sourceLang, CancellationToken ct = default);

        /// <summary>
        /// Gets ONLY the IDs of grammar-group RECORDS for a source_lang.
        /// </summary>
        Task<List<string>> GetGroupIdsByLangAsync(string sourceLang, CancellationToken ct = default);

        /// <summary>
        /// Gets all grammar-example RECORDS (id, snippet, note) for a source_lang.
        /// </summary>
        Task<List<(string Id, string Snippet, string Note)>>
            GetExamplesByLangAsync(string sourceLang, CancellationToken ct = default);

        /// <summary>
        /// Gets grammar-group RECORDS (id, title, summary, html) by IDs, optionally restricted to a source_lang.
        /// </summary>
        Task<List<(string Id, string Title, string Summary, string Html)>>
            GetGroupsByIdsAsync(
                IEnumerable<string> groupIds,
                string sourceLang,
                CancellationToken ct = default);

        /// <summary>
        /// Gets grammar-example RECORDS (id, snippet, note) by IDs.
        /// </summary>
        Task<List<(string Id, string Snippet, string Note)>>
            GetExamplesByIdsAsync(
                IEnumerable<string> exampleIds,
                CancellationToken ct);

    }   
}
