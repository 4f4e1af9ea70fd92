/*
 * Pulls translations changed since an optional time, optionally limited to one lesson through a
 * nullable lessonUid.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface ITranslationApiClient
    {
        Task<List<Translation>?> GetChangedListAsync(DateTime? since, string? lessonUid, CancellationToken ct = default);
    }
}
