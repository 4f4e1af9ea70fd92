/*
 * Lists grammar units for a target language, optionally filtered by topic id.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IGrammarUnitService
    {
        Task<List<GrammarUnit>> GetListAsync(string targetLang, string topicID = "", CancellationToken ct = default);
    }
}
