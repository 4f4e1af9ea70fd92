/*
 * Loads and saves per-user SRS settings, falling back to a built-in default when the user has no
 * stored row. Both getters return the setting with a flag that is true only when a stored row was
 * found. GetNoTrackAsync returns a detached entity, while GetAsync returns a tracked one that
 * DeleteAsync can pass to Remove. UpsertAsync checks for a stored row without tracking, then adds
 * or updates the object it was given and saves.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class SrsSettingLocalRepository : ISrsSettingRepository
    {
        private LocalDbContext _db;

        public SrsSettingLocalRepository(LocalDbContext db)
        {
            _db = db;
        }

        public async Task<(SrsSetting setting, bool notTrack)> GetNoTrackAsync(string userId, CancellationToken ct = default)
        {
            var setting = await _db.SrsSettings
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.UserId == userId, ct);
            bool exist = setting != null;
            if (!exist)
            {
                setting = await GetDefault(userId);
            }
            return (setting!, exist);
        }

        /// <summary>
        /// The returned entity is tracked, so edits to it are written on the context's next save; a
        /// default returned here is not tracked.
        /// </summary>
        public async Task<(SrsSetting setting, bool notTrack)> GetAsync(string userId, CancellationToken ct = default)
        {
            var setting = await _db.SrsSettings.FirstOrDefaultAsync(s => s.UserId == userId, ct);
            bool exist = setting != null;
            if (!exist)
            {
                setting = await GetDefault(userId);
            }
            return (setting!, exist);
        }

        /// <summary>
        /// Builds a new object each call that is never added to the context, so nothing is
        /// persisted until UpsertAsync receives it.
        /// </summary>
        private async Task<SrsSetting> GetDefault(string userId)
        {
            return new SrsSetting
            {
                UserId = userId,
                RequestRetention = 0.95,
                SameDayMinMinutes = 20,
                RoundTo = "Minute",
                MaxReviewCardsPerRound = 200,
                MaxNewCardsPerRound = 20
            };
        }

        public async Task<SrsSetting> UpsertAsync(SrsSetting setting, CancellationToken ct = default)
        {
            // This only decides between Add and Update. The row it loads is not tracked, so it
            // does not clash with the passed setting.
            var (_, exist) = await GetNoTrackAsync(setting.UserId, ct);

            if (!exist)
            {
                _db.SrsSettings.Add(setting);
            }
            else
            {
                // Update marks every property as modified, so all columns are overwritten with the
                // passed object's values, including any left at their defaults.
                _db.SrsSettings.Update(setting);
            }

            await _db.SaveChangesAsync();
            return setting;
        }
        public async Task DeleteAsync(string userId)
        {
            // The tracked instance is needed for Remove. When no row exists, the default comes
            // back with false and nothing is deleted.
            var (setting, exist) = await GetAsync(userId);
            if (exist)
            {
                _db.SrsSettings.Remove(setting);
                await _db.SaveChangesAsync();
            }
        }
    }
}
