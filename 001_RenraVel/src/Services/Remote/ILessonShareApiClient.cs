/*
 * Remote lesson sharing. Share and unshare send the same LessonShareDto, and changed shares are
 * pulled since an optional time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface ILessonShareApiClient
    {
        Task<bool> ShareAsync(LessonShareDto dto, CancellationToken ct);
        Task<bool> UnshareAsync(LessonShareDto dto, CancellationToken ct);

        Task<List<LessonShare>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
