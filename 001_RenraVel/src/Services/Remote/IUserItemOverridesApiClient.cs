/*
 * Sets item overrides through one DTO and pulls a lesson's override DTOs changed since an optional
 * time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote
{
    public interface IUserItemOverridesApiClient
    {
        Task<bool> SetOverridesAsync(OverridesDto dto, CancellationToken ct = default);

        Task<List<OverrideDto>?> GetChangedListAsync(DateTime? since, string lessonUid, CancellationToken ct = default);
    }
}
