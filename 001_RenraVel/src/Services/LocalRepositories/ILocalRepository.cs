/*
 * Local store contract used by upload sync. Four methods each fetch up to batchSize pending-upload
 * entities of one type, and SaveChangesAsync commits whatever was changed on them.
 */
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalRepositories
{
    public interface ILocalRepository
    {
        // Lesson용
        Task<List<Lesson>> GetPendingUploadLessonListAsync(int batchSize, CancellationToken ct = default);
        // LessonItem용
        Task<List<LessonItem>> GetPendingUploadLessonItemListAsync(int batchSize, CancellationToken ct = default);
        // Translation용
        Task<List<Translation>> GetPendingUploadTranslationListAsync(int batchSize, CancellationToken ct = default);
        // Word용
        Task<List<Word>> GetPendingUploadWordListAsync(int batchSize, CancellationToken ct = default);
        
        /// <summary>
        /// Kept apart from the batch reads, so edits made to fetched entities are persisted through
        /// this separate call.
        /// </summary>
        Task SaveChangesAsync(CancellationToken ct = default);
    }
}
