/*
 * Reads grammar units of one language from the local database context, optionally narrowed to a
 * single topic.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class GrammarUnitRepositoryLocal : IGrammarUnitRepository
    {
        private readonly LocalDbContext _context;

        public GrammarUnitRepositoryLocal(LocalDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// An empty topicId, the default, drops the topic condition, so all units of targetLang are
        /// returned.
        /// </summary>
        public async Task<List<GrammarUnit>> GetListAsync(string targetLang, string topicId = "")
        {
            return await _context.GrammarUnits
                .Where(g => g.Language == targetLang &&
                (topicId == "" || g.TopicId == topicId))
                .ToListAsync();
        }

    }
}
