/*
 * Reads batches of local rows that still need uploading, for four entity kinds, and commits
 * changes made to them. Each query picks rows never uploaded or changed after their last upload,
 * and only while SyncedAt is null. Lessons, lesson items and words come oldest change first;
 * translations come newest first. Results are tracked, so a caller can edit them and then call
 * SaveChangesAsync.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class LocalRepository : ILocalRepository
    {
        private readonly LocalDbContext _db;
        public LocalRepository(LocalDbContext db) => _db = db;

        /// <summary>
        /// Example: UploadedAt null, or UpdatedAt 10:05 after UploadedAt 10:00, makes a row
        /// pending, but any row with SyncedAt set is skipped whatever its times; batchSize caps the
        /// count.
        /// </summary>
        public async Task<List<Lesson>> GetPendingUploadLessonListAsync(int batchSize, CancellationToken ct = default)
            => await _db.Lessons
                .Where(l => (l.UploadedAt == null || l.UpdatedAt > l.UploadedAt) && (l.SyncedAt == null))
                .OrderBy(l => l.UpdatedAt)
                .Take(batchSize)
                .ToListAsync(ct);

        public async Task<List<LessonItem>> GetPendingUploadLessonItemListAsync(int batchSize, CancellationToken ct = default)
            => await _db.LessonItems
                .Where(l => (l.UploadedAt == null || l.UpdatedAt > l.UploadedAt) && (l.SyncedAt == null))
                .OrderBy(l => l.UpdatedAt)
                .Take(batchSize)
                .ToListAsync(ct);

        public async Task<List<Translation>> GetPendingUploadTranslationListAsync(int batchSize, CancellationToken ct = default)
            => await _db.Translations
                .Where(l => (l.UploadedAt == null || l.UpdatedAt > l.UploadedAt) && (l.SyncedAt == null))
                .OrderByDescending(l => l.UpdatedAt)
                .Take(batchSize)
                .ToListAsync(ct);

        public async Task<List<Word>> GetPendingUploadWordListAsync(int batchSize, CancellationToken ct = default)
            => await _db.Words
                .Where(l => (l.UploadedAt == null || l.UpdatedAt > l.UploadedAt) && (l.SyncedAt == null))
                .OrderBy(l => l.UpdatedAt)
                .Take(batchSize)
                .ToListAsync(ct);

        /// <summary>
        /// Persists edits to entities returned by the queries above, since none of them use
        /// AsNoTracking.
        /// </summary>
        public Task SaveChangesAsync(CancellationToken ct = default)
            => _db.SaveChangesAsync(ct);
    }
}
