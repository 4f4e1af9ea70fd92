/*
 * Declares grammar topic lists by target language, optionally narrowed by level; the level
 * overload takes no cancellation token.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IGrammarTopicRepository
{
    Task<List<GrammarTopic>> GetListAsync(string langTarget, CancellationToken ct = default);
    Task<List<GrammarTopic>> GetListAsync(string langTarget, string level);
}
