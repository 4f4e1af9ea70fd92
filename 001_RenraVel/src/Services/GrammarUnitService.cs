/*
 * Fetches grammar units for a target language by passing it and an optional topic id to the
 * repository. The topic id defaults to an empty string.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services
{
    public class GrammarUnitService : IGrammarUnitService
    {
        private readonly IGrammarUnitRepository _repo;

        public GrammarUnitService(IGrammarUnitRepository repo)
        {
            _repo = repo;
        }

        public async Task<List<GrammarUnit>> GetListAsync(string targetLang, string topicID = "", CancellationToken ct = default)
        {
            return await _repo.GetListAsync(targetLang, topicID);
        }
    }
}
