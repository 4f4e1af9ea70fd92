/*
 * Reads grammar topics from the local database context, filtered by language and, in one overload,
 * capped at a level. Level codes A1–C2 rank 1–6 and N5–N1 rank 1–5, so both scales share one
 * numeric ordering for the cap.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class GrammarTopicRepositoryLocal : IGrammarTopicRepository
    {
        private readonly LocalDbContext _context;

        public GrammarTopicRepositoryLocal(LocalDbContext context)
        {
            _context = context;
        }

        public async Task<List<GrammarTopic>> GetListAsync(string langTarget, CancellationToken ct = default)
        {
            return await _context.GrammarTopics
                .Where(g => g.Language == langTarget)
                .ToListAsync();
        }
        public async Task<List<GrammarTopic>> GetListAsync(string langTarget, string level)
        {
            // A blank or null langTarget falls back to "en".
            if (string.IsNullOrWhiteSpace(langTarget)) langTarget = "en";

            await _context.GrammarTopics.ToListAsync();
            // A null or unrecognized level ranks int.MaxValue, so every topic of the language
            // passes, even those with unknown levels; e.g. "B1" ranks 3 and keeps A1, A2, B1, N5,
            // N4 and N3 topics.
            int targetRank = GetLevelRank(level);

            // Stored levels are upper-cased and null is read as empty, whereas GetLevelRank
            // matches exactly, so "b1" counts as B1 here but is an unknown request level; unknown
            // stored levels rank 999.
            return await _context.GrammarTopics
                .Where(g => g.Language == langTarget &&
                ((g.Level ?? "").ToUpper() == "A1" ? 1 :
                 (g.Level ?? "").ToUpper() == "A2" ? 2 :
                 (g.Level ?? "").ToUpper() == "B1" ? 3 :
                 (g.Level ?? "").ToUpper() == "B2" ? 4 :
                 (g.Level ?? "").ToUpper() == "C1" ? 5 :
                 (g.Level ?? "").ToUpper() == "C2" ? 6 :
                 (g.Level ?? "").ToUpper() == "N5" ? 1 :
                 (g.Level ?? "").ToUpper() == "N4" ? 2 :
                 (g.Level ?? "").ToUpper() == "N3" ? 3 :
                 (g.Level ?? "").ToUpper() == "N2" ? 4 :
                 (g.Level ?? "").ToUpper() == "N1" ? 5 : 999) <= targetRank)
                .ToListAsync();
        }

        internal static int GetLevelRank(string? level) => level switch
        {
            "A1" => 1, "A2" => 2, "B1" => 3, "B2" => 4, "C1" => 5, "C2" => 6,
            "N5" => 1, "N4" => 2, "N3" => 3, "N2" => 4, "N1" => 5,
            _ => int.MaxValue
        };
    }
}
