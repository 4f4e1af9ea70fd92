/*
 * Declares storage for versioned grammar sets per lesson. It covers a next-version lookup, a save
 * that writes a set together with its group and example rows, and deletion by lesson and version.
 * It also reads groups, examples and HTML by lesson, language or ids, some of them paged by skip
 * and take.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;
public interface IGrammarRepository
{
    Task<int> GetNextVersionAsync(string lessonUid, CancellationToken ct = default);
    /// <summary>
    /// Groups and examples are passed alongside the set in one call, and the saved GrammarSet is
    /// returned.
    /// </summary>
    Task<GrammarSet> SaveSetAsync(GrammarSet set, IEnumerable<GrammarGroupRow> groups, IEnumerable<GrammarExampleRow> examples, CancellationToken ct = default);
    Task DeleteSetAsync(string lessonUid, int version, CancellationToken ct = default);    
    Task<GrammarSet> GetLatestSetAsync(string lessonUid, CancellationToken ct = default);
    /// <summary>
    /// version is optional and defaults to null.
    /// </summary>
    Task<List<GrammarGroupRow>> GetGroupsWithExamplesAsync(string lessonUid, int? version = null, CancellationToken ct = default);
    /// <summary>
    /// Of the two overloads, this one takes the group ids as one string and the next takes them as
    /// a sequence.
    /// </summary>
    Task<string> GetHTMLByGroupIdsAsync(string grammarGroupIds, CancellationToken ct = default);
    Task<string> GetHTMLByGroupIdsAsync(IEnumerable<string> groupIds, CancellationToken ct = default);
    Task<List<string>> GetGroupIdsByLessonsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default);
    Task<List<(string Id, string Title, string Summary, string Md)>> GetGroupsByLangAsync(string sourceLang, CancellationToken ct = default);
    Task<List<string>> GetGroupIdsByLangAsync(string sourceLang, CancellationToken ct = default);
    Task<List<(string ExampleId, string Snippet, string Note)>> GetExamplesByLangAsync(string sourceLang, CancellationToken ct = default);
    Task<List<(string Id, string Title, string Summary, string Md)>> GetGroupsByLangAsync(string sourceLang, int skip, int take, CancellationToken ct = default);
    Task<List<(string ExampleId, string Snippet, string Note)>> GetExamplesByIdsAsync(IEnumerable<string> exampleIds, CancellationToken ct);
    Task<List<(string Id, string Title, string Summary, string Md)>> GetGroupsByIdsAsync(IEnumerable<string> groupIds, string sourceLang, CancellationToken ct = default);
}
