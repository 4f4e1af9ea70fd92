/*
 * Declares hashtag suggestions for a prefix in a language, limited by top.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IHashtagRepository
{
    Task<List<Hashtag>> GetSuggestionsAsync(string prefix, string lang, int top, CancellationToken ct = default);
}
