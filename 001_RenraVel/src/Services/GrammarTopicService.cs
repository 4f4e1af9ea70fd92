/*
 * Lists grammar topics for a target language through the repository. One overload passes a
 * cancellation token, the other passes a level argument instead.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services
{
    public class GrammarTopicService : IGrammarTopicService
    {
        private readonly IGrammarTopicRepository _repo;

        public GrammarTopicService(IGrammarTopicRepository repo)
        {
            _repo = repo;
        }

        public async Task<List<GrammarTopic>> GetListAsync(string langTarget, CancellationToken ct = default)
        {
            return await _repo.GetListAsync(langTarget, ct);
        }

        public async Task<List<GrammarTopic>> GetListAsync(string langTarget, string level)
        {
            return await _repo.GetListAsync(langTarget, level);
        }
    }
}
