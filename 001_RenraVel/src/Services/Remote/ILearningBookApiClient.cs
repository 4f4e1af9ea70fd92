/*
 * Remote learning book calls. Add, rename, archive and delete each send a small DTO and return a
 * success flag, and GetChangedListAsync pulls books changed since an optional time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;


namespace RenraVel.Services.Remote
{
    public interface ILearningBookApiClient
    {
        Task<bool> AddBookAsync(LearningBookDto dto, CancellationToken ct = default);
        Task<bool> RenameAsync(LearningBookDto dto, CancellationToken ct = default);
        Task<bool> SetArchivedAsync(LearningBookArchivedDto dto, CancellationToken ct = default);
        Task<bool> DeleteAsync(LearningBookUidDto dto, CancellationToken ct = default);

        Task<List<LearningBook>> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
