/*
 * Pulls UserNativeOverride records for one user and lesson changed since an optional time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;
public interface INativeOverridesApiClient
{
    Task<List<UserNativeOverride>?> GetChangedListAsync(string userId, string lessonUid, DateTime? since, CancellationToken ct = default);
}
