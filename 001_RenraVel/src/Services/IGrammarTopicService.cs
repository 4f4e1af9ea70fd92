/*
 * Lists grammar topics for a target language, optionally narrowed by a level.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IGrammarTopicService
    {
        Task<List<GrammarTopic>> GetListAsync(string langTarget, CancellationToken ct = default);
        Task<List<GrammarTopic>> GetListAsync(string langTarget, string level);
    }
}
