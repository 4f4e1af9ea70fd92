/*
 * Remote learning item calls. Unlike the book client, GetChangedListAsync needs lbUid as well as
 * the since time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface ILearningItemApiClient
    {
        Task<bool> UpsertAsync(LearningItemDto dto, CancellationToken ct = default);
        Task<bool> SetArchivedAsync(LearningItemArchivedDto dto, CancellationToken ct = default);

        Task<List<LearningItem>> GetChangedListAsync(DateTime? since, string lbUid, CancellationToken ct = default);
    }
}
