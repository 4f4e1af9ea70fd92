/*
 * Declares one grammar unit list read by target language, with topicID defaulting to an empty
 * string.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IGrammarUnitRepository
{
    Task<List<GrammarUnit>> GetListAsync(string targetLang, string topicID = "");
}
