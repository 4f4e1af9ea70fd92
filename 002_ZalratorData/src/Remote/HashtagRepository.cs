/*
 * Returns up to top hashtags as suggestions, optionally limited to one language and to keys
 * starting with a normalized prefix. The most used tags come first. A blank prefix or language
 * simply drops that filter.
 */
namespace Zalrator.Data.Remote
{
    using Zalrator.Data;
    using Zalrator.Data.Helpers;
    using Zalrator.Domain.Entities;
    using Zalrator.Domain.Interfaces;
    using Microsoft.EntityFrameworkCore;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class HashtagRepository : IHashtagRepository
    {
        private readonly RemoteDbContext _db;

        public HashtagRepository(RemoteDbContext db)
        {
            _db = db;
        }

        public async Task<List<Hashtag>> GetSuggestionsAsync(
            string? prefix,
            string? lang,
            int top,
            CancellationToken ct = default)
        {
            var q = _db.Hashtags.AsQueryable();

            // A null or whitespace lang means tags of every language are considered.
            if (!string.IsNullOrWhiteSpace(lang))
                q = q.Where(h => h.Lang == lang);

            if (!string.IsNullOrWhiteSpace(prefix))
            {
                // The raw prefix is normalized and then matched against TagKey rather than the
                // displayed TagText.
                var key = HashtagHelper.NormalizeKey(prefix);

                q = q.Where(h => h.TagKey.StartsWith(key));
            }

            // Ties in UsageCount are ordered alphabetically by TagText, so results are stable
            // between calls; for example, with top 5 only the five highest counts come back.
            return await q
                .OrderByDescending(h => h.UsageCount)
                .ThenBy(h => h.TagText)
                .Take(top)
                .ToListAsync(ct);
        }
    }
}
